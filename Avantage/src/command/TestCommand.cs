/*
 * Checks connectivity by listing the IDF table's columns. It replies "OK,<welcome line>" once the
 * list ends.
 */
using Utilities.SQS.Requests;

namespace Avantage.command
{
    class TestCommand : R03Command
    {
        public TestCommand(Config config, BaseRequest testRequest) : base(config, testRequest, "IDF")
        {
        }

        protected override bool processLine(string line)
        {
            bool reading = base.processLine(line);
            // Reached only when the END line arrives, because ERR lines throw in the base class
            // first.
            if (!reading)
                sendResponse("OK," + version);
            return reading;
        }
    }
}
