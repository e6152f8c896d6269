/*
 * Request type that adds no members to BaseRequest.
 */
using Utilities.SQS.Requests;

namespace Avantage.request
{
    public class ConfigRequest : BaseRequest
    {
        public ConfigRequest()
        {
        }
    }
}
