using System.ServiceProcess;
using System.Threading;

namespace Avantage
{
    /// <summary>
    /// The Windows service: OnStart runs the polling loop on its own thread, OnStop ends it.
    /// </summary>
    public class AvantageService : ServiceBase
    {
        private AvantageClient client;

        public AvantageService()
        {
            ServiceName = AvantageClient.PLIVE_SYNC_SERVICE_NAME;
        }

        static void Main()
        {
            Run(new AvantageService());
        }

        protected override void OnStart(string[] args)
        {
            client = new AvantageClient();
            new Thread(client.startPolling) { IsBackground = true }.Start();
        }

        protected override void OnStop()
        {
            client.stop();
        }
    }
}
