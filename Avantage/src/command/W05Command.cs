/*
 * Sends one invoicing line. It first runs an ESCAPE command on the same connection, then sends
 * "<reqNo>,W05,,<data>". It reads a single reply and reports it as DONE or ERROR.
 */
using System;
using Avantage.request;
using Utilities.SQS.Requests;

namespace Avantage.command
{
    public class W05Command : BaseCommand
    {
        private string data;
        private string escapeChar;

        public W05Command(Config config, InvoicingRequest request) : base(config, request)
        {
            data = request.data;
            escapeChar = request.escapeChar;
        }

        public override void execute()
        {
			// ESCAPE COMMAND
            EscapeCommand command = new EscapeCommand(config, this.request, connection, escapeChar);
            // Must come first, since an escape failure throws and keeps W05 from being sent.
            command.execute();

			// W05 COMMAND
			base.execute();
        }
        
        protected override string getRequest()
        {
			return reqNo + ",W05,," + data;
        }

        protected override bool processLine(string line)
        {
			string[] fields = line.Split(new char[]{','});
            // Reads the third field as status and the fourth as the message.
            string status = fields[2];
            string data = fields[3];
            if (status == "ERR") {
                sendResponse("ERROR: " + data);
                throw new Exception(data);
            }
            else
            {
                // Any status other than ERR counts as success.
                sendResponse("DONE," + data);
                return false;
            }
        }
    }
}
