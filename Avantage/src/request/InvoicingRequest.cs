/*
 * Message body for InvoicingRequest, carrying W05 data and an optional escape character.
 */
using Utilities.SQS.Requests;

namespace Avantage.request
{
    public class InvoicingRequest : BaseRequest
    {
        public string escapeChar { get; set; }
        public string data { get; set; }

        public InvoicingRequest()
        {
        }
    }
}
