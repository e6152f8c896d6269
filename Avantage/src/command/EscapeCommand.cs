/*
 * Sends an ESCAPE line, with an optional escape character, on an existing connection and reads
 * exactly one reply. A reply whose second field is ERR throws, with quotes removed from the
 * message.
 */
using System;
using Utilities.SQS.Requests;

namespace Avantage.command
{
    public class EscapeCommand : BaseCommand
    {
        private string escapeChar;

        public EscapeCommand(Config config, BaseRequest request, MainTcpConnection connection, string escapeChar) : base(config, request, connection)
        {
            this.escapeChar = escapeChar;
        }

        protected override string getRequest()
        {
			// Carries no request number, unlike the R and W commands.
			return "ESCAPE" +  (String.IsNullOrEmpty(escapeChar) ? "" : "," + escapeChar);
        }

        protected override bool processLine(string line)
        {
            string[] fields = line.Split(new char[] { ',' });
            string status = fields[1];
            string data = fields[2];
            if (status == "ERR")
                throw new Exception(data.Replace("\"", ""));
            // Always stops after one line.
            return false;
        }
    }
}
