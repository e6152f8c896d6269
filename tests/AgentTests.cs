using Avantage;
using Stubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utilities.SQS;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The agent as the service runs it, polling on a background thread with the shipped config,
    /// against the local SQS server and the platform and accounting server stand-ins.
    /// </summary>
    public class AgentFixture
    {
        public readonly AccountingServer accounting = new AccountingServer(2131);
        public readonly PlatformServer platform = new PlatformServer(8765, "demo", "agent", "secret");

        public AgentFixture()
        {
            Config config = AvantageClient.GetConfiguration(null);
            // With the key cleared, PassKeyFromThePlatformIsSaved can only pass if the agent
            // stores a key it got from the platform.
            config.PROGRESSION_PASSKEY = null;
            // This is written before polling starts, so the agent reads the cleared key.
            AvantageClient.WriteConfiguration(config, null);
            accounting.Start();
            platform.Start();
            // Polling runs on a background thread so that it does not keep the test process alive.
            new Thread(new AvantageClient().startPolling) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends a request and gathers its replies up to the first DONE, OK or ERROR line.
        /// </summary>
        public List<string> Ask(string requestType, string json)
        {
            // Each request gets a new reply queue, so replies left over from earlier requests
            // cannot mix in.
            string replyQueueUrl = AwsClientManager.get().getAmazonSQS().CreateQueue("replies-" + Guid.NewGuid().ToString("N")).QueueUrl;
            platform.Send(requestType, json, replyQueueUrl);
            List<string> replies = new List<string>();
            // After 60 seconds it returns what has come, so a lost reply fails the assertion
            // instead of hanging the run.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end && !replies.Any(reply => reply.StartsWith("DONE") || reply.StartsWith("OK,") || reply.StartsWith("ERROR")))
                replies.AddRange(platform.Receive(replyQueueUrl));
            return replies;
        }
    }

    public class AgentTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture agent;

        public AgentTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TestRequestRepliesWithTheWelcomeLine()
        {
            Assert.Equal(new[] { "OK," + AccountingServer.WELCOME }, agent.Ask("TestRequest", "{}"));
        }

        [Fact]
        public void ClientSyncSendsHeaderRecordsInIndexOrderAndCount()
        {
            // The header line comes first, then the records, then DONE with the record count.
            Assert.Equal(new[] { "CNUM,CNOM,CVILLE", "C001,Gagnon Ltee,Montreal", "C002,Roy et Fils,Laval", "C003,Tremblay Inc,Quebec", "DONE,3" },
                agent.Ask("SyncRequest", "{\"EntityName\":\"Client\"}"));
        }

        [Fact]
        public void TaxConfigSyncSendsTheFieldListAndTheListedColumns()
        {
            // The trailing empty value is the DUMMY column.
            Assert.Equal(new[] { "TAXPRC1,TAXPRC2,TAXFEDAV,TAXFEDAP,TAXAPESC,TAXDESC,TAXTYPE,LASTUPD,TAXROW,DUMMY",
                "13.000,0.000,N,N,N,TVH,H,2026-01-01,2,", "5.000,9.975,N,O,N,TPS-TVQ,Q,2026-01-01,1,", "DONE,2" },
                agent.Ask("SyncRequest", "{\"EntityName\":\"TaxConfig\"}"));
        }

        [Fact]
        public void InvoicingGivesTheNewNumberOrTheServersError()
        {
            Assert.Matches("^DONE,10\\d\\d$", agent.Ask("InvoicingRequest", "{\"escapeChar\":\"~\",\"data\":\"C001,P10,2\"}").Single());
            // With empty data the server's error text is passed on after "ERROR: ".
            Assert.Equal("ERROR: No invoice data", agent.Ask("InvoicingRequest", "{\"data\":\"\"}").First());
        }

        [Fact]
        public void RefusedLoginIsReported()
        {
            // The fixture is shared by every test in the class, so the finally puts the password
            // back for the tests that run later.
            agent.accounting.Password = "changed";
            try
            {
                Assert.Equal(new[] { "ERROR: Login failed: Invalid user or password" }, agent.Ask("TestRequest", "{}"));
            }
            finally
            {
                agent.accounting.Password = "admin";
            }
        }

        [Fact]
        public void PassKeyFromThePlatformIsSaved()
        {
            Assert.Equal(new[] { "OK," + AccountingServer.WELCOME }, agent.Ask("TestRequest", "{}"));
            Assert.False(string.IsNullOrEmpty(AvantageClient.GetConfiguration(null).PROGRESSION_PASSKEY));
        }
    }
}
