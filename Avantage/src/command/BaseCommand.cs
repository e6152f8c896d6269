/*
 * Runs one request-reply exchange with the Avantage TCP server, with subclasses supplying the
 * request line and line-by-line parsing. connectAndExecute opens a connection, reads the welcome
 * line, logs in, calls execute and always closes. Sub-commands built with an existing connection
 * call execute directly, so they share the parent's session. Each execute takes a new process-wide
 * request number that subclasses use to match reply lines. Results and errors go to the request's
 * SQS response queue, or to the log when there is none.
 */
using System;
using log4net;
using System.Net.Sockets;
using Utilities.SQS.Requests;
using Utilities.SQS;
using Amazon.SQS;
using Amazon.SQS.Model;
using System.Threading;

namespace Avantage.command
{
    public abstract class BaseCommand
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(BaseCommand));
        /// <summary>
        /// Shared by all commands and incremented atomically; for example, when it is 4, the next
        /// execute uses reqNo 5.
        /// </summary>
        public static int REQ_NUMBER = 0;

        public Config config { get; set; }
        public BaseRequest request { get; set; }
        protected int reqNo;
        protected string version;

        protected MainTcpConnection connection;

        public BaseCommand(Config config, BaseRequest request)
        {
            this.config = config;
            this.request = request;
        }

        public BaseCommand(Config config, BaseRequest request, MainTcpConnection connection)
        {
            this.config = config;
            this.request = request;
            this.connection = connection;
        }

        /// <summary>
        /// Exceptions are not rethrown, so a failed command reports "ERROR: message" and the agent
        /// keeps polling.
        /// </summary>
        public virtual void connectAndExecute()
        {
            try
            {
                connection = new MainTcpConnection();
                connection.connect(config.SERVER_HOSTNAME, config.SERVER_PORT);
                debug("Connected to Avantage MainTCP at " + config.SERVER_HOSTNAME + ":" + config.SERVER_PORT);
                try
                {
                    readWelcome();
                    doLogin();
                    execute();
                }
                finally
                {
                    connection.close();
                }
            }
            catch (Exception exc)
            {
                // Skips the error reply when the failure itself came from a missing SQS queue,
                // since sending to that queue again would fail too.
                if (exc.Message != "The specified queue does not exist for this wsdl version.")
                    sendResponse("ERROR: " + exc.Message);
                LOG.Error(exc);
            }
        }

        /// <summary>
        /// The reply is read only after the full request is written; readResponse keeps reading
        /// until processLine returns false.
        /// </summary>
        public virtual void execute()
        {
            reqNo = Interlocked.Increment(ref REQ_NUMBER);
            sendRequest(getRequest());
            readResponse();
        }

        #region protected abstract
        protected abstract string getRequest();
        protected abstract bool processLine(string line);
        #endregion
        #region private 
        private void doLogin()
        {
            // The password is sent in clear text on the socket but is masked in sendRequest's
            // debug log.
            sendRequest("LOGIN," + config.NO_CIE + "," + config.USERNAME + "," + config.PASSWORD);
            string ls_reponse = connection.sr.ReadLine();
            debug(ls_reponse);
            if (ls_reponse.StartsWith("LOGIN,ERR"))
            {
                // Expects "LOGIN,ERR,<message>" and uses the third field as the error text.
                throw new Exception("Login failed: " + ls_reponse.Split(new char[] { ',' })[2]);
            }
        }

        private string readWelcome()
        {
            string ls_reponse = connection.sr.ReadLine();
            debug(ls_reponse);
            // The welcome line is kept as version, which TestCommand reports back.
            this.version = ls_reponse;
            return ls_reponse;
        }

        private void sendRequest(string request)
        {
            debug("Sending request: " + (request != null && request.StartsWith("LOGIN,") ? "LOGIN,***" : request));
            connection.sw.WriteLine(request);
        }

        protected virtual void sendResponse(string response)
        {
            // Each call is one SQS message, so a dump sends one message per line.
            if (this.request != null && !string.IsNullOrEmpty(this.request.ResponseQueueUrl))
            {
                AmazonSQSClient sqsClient = AwsClientManager.get().getAmazonSQS();
                sqsClient.SendMessage(new SendMessageRequest(this.request.ResponseQueueUrl, response));
            }
            else
            {
                LOG.Info(response);
            }
        }

        private void readResponse()
        {
            string ls_reponse;
            do
            {
                // At end of stream ReadLine returns null, and that null is passed to processLine.
                ls_reponse = connection.sr.ReadLine();
                debug(ls_reponse);
            } while (processLine(ls_reponse));
        }

        protected void debug(string msg)
        {
            if (config.DEBUG)
                LOG.Debug(msg);
        }
        #endregion
    }
}
