using System;
using Utilities.SQS.Requests;

namespace Avantage.command
{
    public class R09Command : BaseCommand
    {
        private string filename;
        private string fields;

        public R09Command(Config config, BaseRequest request, string filename) : base(config, request)
        {
            this.filename = filename;
        }

        public R09Command(Config config, BaseRequest request, string filename, string fields) : base(config, request)
        {
            this.filename = filename;
            this.fields = fields;
        }

        protected override string getRequest()
        {
            // A null list becomes empty, and in that case no header is sent.
            if (fields == null)
                fields = "";
            else
                sendResponse(fields); // send header
            return reqNo + ",R09,," + filename + ",,," + fields;
        }

        protected override bool processLine(string line)
        {
            if (line.StartsWith(reqNo + ",R09,ERR"))
                throw new Exception(line.Split(new char[] { ',' })[3]);

            if (line.StartsWith(reqNo + ",R09,OK,END"))
            {
                // Takes the fifth field of the END line as the size.
                string fsize = line.Split(new char[] { ',' })[4];
                sendResponse("DONE," + fsize);
                return false;
            }
            else if (line.StartsWith(reqNo + ",R09,OK,BEGIN"))
                return true;

            processData(line);
            return true;
        }

        protected void processData(string data)
        {
            sendResponse(data);
        }
    }
}
