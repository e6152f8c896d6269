namespace Utilities.SQS.Requests
{
    /// <summary>
    /// EntityName names what is read: Client, Product, Config or TaxConfig.
    /// </summary>
    public class SyncRequest : BaseRequest
    {
        public string EntityName { get; set; }
    }
}
