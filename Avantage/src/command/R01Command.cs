/*
 * Dumps a table as lines. It first runs R03 on the same connection to get the column names, sends
 * them as a header, then sends "<reqNo>,R01,,<table>,<index>" and forwards each data line. A final
 * DONE message carries the size from the END line.
 */
using System;
using System.Linq;
using Utilities.SQS.Requests;

namespace Avantage.command
{
    public class R01Command : BaseCommand
    {
        private string table;
        private string index;

        public R01Command(Config config, BaseRequest request, string table, string index) : base(config, request)
        {
            this.table = table;
            this.index = index;
        }

        protected override string getRequest()
        {
            // For example, with reqNo 6, table CLI and index CNUM, this gives "6,R01,,CLI,CNUM".
            return reqNo + ",R01,," + table + "," + index;
        }

        public override void execute()
        {
            // Get header
            R03Command r03command = new R03Command(config, this.request, connection, table);
            // Takes its own request number, so R01 gets the next one; for example, R03 uses 5 and
            // R01 uses 6.
            r03command.execute();
            string header = String.Join(",", r03command.fields);
            debug(header);

            // Send header to response
            sendResponse(header);
            base.execute();
        }

        protected override bool processLine(string line)
        {
            if (line.StartsWith(reqNo + ",R01,ERR"))
            {
                // The fourth field holds the error; the throw then reaches connectAndExecute's
                // catch.
                string error = line.Split(new char[] { ',' })[3];
                sendResponse("ERROR: " + error);
                throw new Exception(error);
            }

            if (line.StartsWith(reqNo + ",R01,OK,END"))
            {
                // The fifth field of "<reqNo>,R01,OK,END,<size>" is reported as "DONE,<size>".
                string fsize = line.Split(new char[] { ',' })[4];
                sendResponse("DONE," + fsize);
                return false;
            }

            if (line.StartsWith(reqNo + ",R01,OK,BEGIN"))
                return true;
            
            // Any line not marked ERR, END or BEGIN is treated as a data row.
            processData(line);
            return true;
        }

        protected virtual void processData(string data)
        {
            debug(data);
            sendResponse(data);
        }
    }
}
