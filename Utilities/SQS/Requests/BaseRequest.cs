namespace Utilities.SQS.Requests
{
    /// <summary>
    /// A message body from the platform; replies go to ResponseQueueUrl.
    /// </summary>
    public class BaseRequest
    {
        public string ResponseQueueUrl { get; set; }
    }
}
