/*
 * Wraps one TCP session to the Avantage server as a line reader and writer. The session uses the
 * system default encoding and 60 s send and receive timeouts.
 */
using System.Net.Sockets;
using System.IO;
using System.Text;

namespace Avantage.command
{
    public class MainTcpConnection
    {
        private NetworkStream stream;
        private TcpClient client;

        public StreamReader sr { get; set; }
        public StreamWriter sw { get; set; }

        public void connect(string hostname, int port)
        {
            client = new TcpClient(hostname, port);
            client.ReceiveTimeout = 60000;
            client.SendTimeout = 60000;
            stream = client.GetStream();
            sr = new StreamReader(stream, Encoding.Default);
            sw = new StreamWriter(stream, Encoding.Default);
            // Each WriteLine is flushed immediately, which the commands rely on because they block
            // reading the reply straight after writing.
            sw.AutoFlush = true;
        }

        /// <summary>
        /// Closes the reader, writer, stream and client in order; it requires connect to have run
        /// first.
        /// </summary>
        public void close()
        {
            sr.Close();
            sw.Close();
            stream.Close();
            client.Close();
        }
    }
}
