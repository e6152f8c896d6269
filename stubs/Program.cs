// Hosts the platform and accounting server stand-ins: Stubs.exe [platform port] [accounting port].
// Each line typed in, "<RequestType> <JSON body>", is sent to the agent; its replies are printed.
using System;
using System.Threading;
using Utilities.SQS;

namespace Stubs
{
    class Program
    {
        static void Main(string[] args)
        {
            new AccountingServer(args.Length > 1 ? int.Parse(args[1]) : 2131).Start();
            PlatformServer platform = new PlatformServer(args.Length > 0 ? int.Parse(args[0]) : 8765, "demo", "agent", "secret");
            platform.Start();
            string replyQueueUrl = AwsClientManager.get().getAmazonSQS().CreateQueue("avantage-demo-replies").QueueUrl;
            new Thread(() =>
            {
                while (true)
                    foreach (string reply in platform.Receive(replyQueueUrl))
                        Console.WriteLine(reply);
            }) { IsBackground = true }.Start();

            Console.WriteLine("Ready: type <RequestType> <JSON body>, e.g. TestRequest {}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    int space = line.IndexOf(' ');
                    platform.Send(line.Substring(0, space), line.Substring(space + 1), replyQueueUrl);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Not sent: " + e.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
