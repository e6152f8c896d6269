/*
 * Asks the server for a table's column list with "<reqNo>,R03,<table>". It collects the first
 * field of each data line, quotes stripped, into fields. R01 uses this as its header, and
 * TestCommand uses it as a connection check.
 */
using System;
using Utilities.SQS.Requests;

namespace Avantage.command
{
    public class R03Command : BaseCommand
    {
        private string table;
        /// <summary>
        /// Never cleared, so repeated execute calls on one instance append more names.
        /// </summary>
        public System.Collections.Generic.List<string> fields { get; }

        public R03Command(Config config, BaseRequest request, string table) : base(config, request)
        {
            this.table = table;
            this.fields = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Used as a sub-command on a parent's open connection through execute.
        /// </summary>
        public R03Command(Config config, BaseRequest request, MainTcpConnection connection, string table) : base(config, request, connection)
        {
            this.table = table;
            this.fields = new System.Collections.Generic.List<string>();
        }

        protected override string getRequest()
        {
            return reqNo + ",R03," + table;
        }

        protected override bool processLine(string line)
        {
            if (line.StartsWith(reqNo + ",R03,ERR"))
                throw new Exception(line.Split(new char[] { ',' })[3]);
            if (line.StartsWith(reqNo + ",R03,OK,END"))
                return false;
            if (line.StartsWith(reqNo + ",R03,OK,BEGIN"))
                return true;
            processData(line);
            return true;
        }

        protected virtual void processData(string data)
        {
            // Only get header fields
            debug(data);
            // For example, a line starting "\"CNUM\"," adds CNUM.
            fields.Add(data.Split(new char[] { ',' })[0].Replace("\"", ""));
        }
    }
}
