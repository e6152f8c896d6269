/*
 * Runs the agent's main loop, which bridges a remote queue service and an Avantage TCP server. It
 * asks the Progression server for an SQS queue URL, long-polls that queue, and turns each message
 * into a command according to its RequestType attribute. Each command opens its own TCP session
 * and sends its results to the request's response queue. The settings are re-read from
 * avantage.config whenever polling restarts. Any failure in fetching the URL or dispatching a
 * message drops back to the outer loop, which waits and starts over.
 */
using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;
using Avantage.command;
using Avantage.request;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Utilities;
using Utilities.SQS;
using Utilities.SQS.Requests;

namespace Avantage
{
    public class AvantageClient
    {
        public static readonly string PLIVE_SYNC_SERVICE_NAME = "AlviLix - Avantage Agent";
        /// <summary>
        /// Wait of 10 s, used both when PROGRESSION_URL is unset and after any failure in the
        /// polling cycle.
        /// </summary>
        public static readonly int MILLIS_WAIT_BEFORE_RETRY = 10000;

        private ILog log;

        /// <summary>
        /// Checked by both loops and set only by stop(); the inner loop sees it only after the
        /// current receive returns, which can take up to the 20 s long-poll wait.
        /// </summary>
        private bool shutdown;

        private Config config;

        /// <summary>
        /// The configuration is read before log4net is set up, because the log context needs its
        /// configPath; log is assigned only after InitializeLog4Net.
        /// </summary>
        public AvantageClient()
        {
            this.config = GetConfiguration(null);
            InitializeLog4Net(config);
            log = LogManager.GetLogger(typeof(AvantageClient));
        }

        /// <summary>
        /// Blocks the calling thread until stop() is called; every retry path loops back here
        /// rather than returning.
        /// </summary>
        public void startPolling()
        {
            while (!shutdown)
            {
                // Re-read on each outer pass, so edits to the file and a passkey saved by
                // ProcessPassKey take effect after a wait or failure.
                config = GetConfiguration(null);
                if (string.IsNullOrEmpty(config.PROGRESSION_URL))
                {
                    log.Info(string.Format("Config not set, retrying in {0} seconds", MILLIS_WAIT_BEFORE_RETRY / 1000));
                    Thread.Sleep(MILLIS_WAIT_BEFORE_RETRY);
                }
                else
                {
                    try
                    {
                        // Builds
                        // <PROGRESSION_URL>/server/modules/<PROGRESSION_CIE>/avantage/getQueueUrl.
                        string url = config.PROGRESSION_URL + "/server/modules/" + config.PROGRESSION_CIE + "/avantage/getQueueUrl";
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.Method = "GET";
                        // 60000 ms, so an unresponsive server costs a minute before the catch
                        // below waits another 10 s.
                        request.Timeout = 60000;
                        ProgressionUtils.AuthenticateRequest(request, config.PROGRESSION_USER, config.PROGRESSION_PWD, config.PROGRESSION_PASSKEY);
                        string queueURL;
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            // Error statuses usually surface as a WebException from GetResponse;
                            // this check catches other non-OK successes such as 204.
                            if (response.StatusCode != HttpStatusCode.OK)
                                throw new Exception("An error occurred getting SQS Queue URL from Progession at " + url);

                            // Done before the body is read, so a new passkey sent by the server is
                            // saved to disk even if the rest of the cycle fails.
                            ProcessPassKey(response);

                            StreamReader reader = new StreamReader(response.GetResponseStream());
                            // The whole body, untrimmed, becomes the queue URL.
                            queueURL = reader.ReadToEnd();
                            reader.Close();
                        }

                        log.Info(string.Format("Got queue URL from Progression: {0}", queueURL));

                        AmazonSQSClient sqsClient = AwsClientManager.get().getAmazonSQS();
                        ReceiveMessageRequest sqsRequest = new ReceiveMessageRequest(queueURL);
                        // Long polling: each receive waits up to 20 s and returns at most one
                        // message.
                        sqsRequest.WaitTimeSeconds = 20;
                        sqsRequest.MaxNumberOfMessages = 1;
                        // Asks for all message attributes so that RequestType is present below.
                        sqsRequest.MessageAttributeNames.Add("All");

                        // Keeps the same queue URL until shutdown or until an exception sends
                        // control to the outer catch, which fetches the URL again.
                        while (!shutdown)
                        {
                            List<Message> msgList = sqsClient.ReceiveMessage(sqsRequest).Messages;

                            if (msgList.Count > 0)
                            {
                                foreach (Message msg in msgList)
                                {
                                    // Deleted before it is handled, so a message that fails to
                                    // parse or dispatch is not delivered again.
                                    sqsClient.DeleteMessage(new DeleteMessageRequest(queueURL, msg.ReceiptHandle));
                                    // A message without a RequestType attribute makes the
                                    // dictionary indexer throw, which ends this inner loop like
                                    // the throws below.
                                    string type = msg.MessageAttributes["RequestType"].StringValue;
                                    if (string.IsNullOrEmpty(type))
                                    {
                                        throw new Exception("Empty request type!");
                                    }
                                    switch (type)
                                    {
                                        case "TestRequest":
                                            // Errors inside a command are caught by
                                            // BaseCommand.connectAndExecute; only parse or
                                            // dispatch errors leave this loop.
                                            processTestRequest(JSonConverter.ConvertJSonToObject<TestRequest>(msg.Body), config);
                                            break;
                                        case "SyncRequest":
                                            processSyncRequest(JSonConverter.ConvertJSonToObject<SyncRequest>(msg.Body), config);
                                            break;
                                        case "InvoicingRequest":
                                            processInvoicingRequest(JSonConverter.ConvertJSonToObject<InvoicingRequest>(msg.Body), config);
                                            break;
                                        default:
                                            throw new Exception("Invalid request type: " + type);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // After the wait, the outer loop reloads the config and requests a fresh
                        // queue URL.
                        log.Error("Problem polling Progression", e);
                        Thread.Sleep(MILLIS_WAIT_BEFORE_RETRY);
                    }
                }
            }
        }

        private void processTestRequest(TestRequest testRequest, Config config)
        {
            TestCommand command = new TestCommand(config, testRequest);
            command.connectAndExecute();
        }

        private void processInvoicingRequest(InvoicingRequest invoicingRequest, Config config)
        {
            W05Command w05Command = new W05Command(config, invoicingRequest);
            w05Command.connectAndExecute();
        }

        /// <summary>
        /// Maps EntityName to a table dump: Client and Product use R01 on CLI/CNUM and PRO/PNUM,
        /// while Config and TaxConfig use R09 on a .dbf file with a fixed field list, which
        /// R09Command also sends as the header.
        /// </summary>
        private void processSyncRequest(SyncRequest syncRequest, Config config)
        {
            BaseCommand command;

            switch (syncRequest.EntityName)
            {
                case "Client":
                    command = new R01Command(config, syncRequest, "CLI", "CNUM");
                    break;
                case "Product":
                    command = new R01Command(config, syncRequest, "PRO", "PNUM");
                    break;
                case "Config":
                    command = new R09Command(config, syncRequest, "SOLDE.dbf", "SPTXF1,SPTXF2,SPTXF3,STXFEDESC,SDEFVENT,SDEFPROV,SNOFACT,SCFFACT");
                    break;
                case "TaxConfig":
                    command = new R09Command(config, syncRequest, "TAXPRO.dbf", "TAXPRC1,TAXPRC2,TAXFEDAV,TAXFEDAP,TAXAPESC,TAXDESC,TAXTYPE,LASTUPD,TAXROW,DUMMY");
                    break;
                default:
                    // Propagates to startPolling's catch, restarting the polling cycle.
                    throw new Exception("Unsupported sync entity: " + syncRequest.EntityName);
            }
            command.connectAndExecute();
        }

        public void stop()
        {
            shutdown = true;
        }

        /// <summary>
        /// Reloads the file rather than reusing the in-memory config, so only the passkey changes
        /// on disk; startPolling sees the new value at its next reload.
        /// </summary>
        private void ProcessPassKey(WebResponse response)
        {
            string passkey = ProgressionUtils.GetPassKey(response);
            if (passkey != null)
            {
                // Make sure we've read latest version of config
                Config config = GetConfiguration(null);
                config.PROGRESSION_PASSKEY = passkey;
                WriteConfiguration(config, null);
            }
        }

        /// <summary>
        /// A null path means the directory of the running assembly; the result is never null,
        /// because Config.ReadFromXMLFile falls back to defaults.
        /// </summary>
        public static Config GetConfiguration(string path)
        {
            return Config.ReadFromXMLFile(path);
        }

        /// <summary>
        /// Overwrites avantage.config in the given directory, or in the assembly's directory when
        /// path is null, joining the parts with a backslash.
        /// </summary>
        public static void WriteConfiguration(Config config, string path)
        {
            if (path == null)
                path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string xml = XmlUtils.ToXml(config);
            FileUtils.WriteInFile(path + "\\" + Config.CONFIG_FILE_NAME, xml);
        }

        /// <summary>
        /// configPath is null when the file could not be loaded, and the company name then comes
        /// from the default config.
        /// </summary>
        private void InitializeLog4Net(Config config)
        {
            Utilities.LogUtils.LogContext context = new Utilities.LogUtils.LogContext(
                "avantage", null, config.configPath, System.Reflection.Assembly.GetExecutingAssembly());
            context.CompanyName = this.config?.PROGRESSION_CIE;
            LogUtils.InitializeLog4net(context);
        }
    }
}
