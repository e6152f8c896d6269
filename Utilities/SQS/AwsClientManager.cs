using Amazon.SQS;

namespace Utilities.SQS
{
    /// <summary>
    /// One shared SQS client, made with the SDK's own defaults: the environment chooses its
    /// region, credentials and endpoint.
    /// </summary>
    public class AwsClientManager
    {
        private static readonly AwsClientManager instance = new AwsClientManager();

        private AmazonSQSClient amazonSQS;

        public static AwsClientManager get()
        {
            return instance;
        }

        public AmazonSQSClient getAmazonSQS()
        {
            lock (this)
            {
                if (amazonSQS == null)
                    amazonSQS = new AmazonSQSClient();
                return amazonSQS;
            }
        }
    }
}
