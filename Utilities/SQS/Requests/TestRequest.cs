namespace Utilities.SQS.Requests
{
    /// <summary>
    /// Carries nothing beyond BaseRequest.
    /// </summary>
    public class TestRequest : BaseRequest
    {
    }
}
