// Stand-in for the accounting server: its line protocol over TCP, as the agent's commands use it,
// on small CSV tables in data/ (first line the field names). Invoices written by W05 stay in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class AccountingServer
    {
        public const string WELCOME = "Avantage MainTCP stand-in 1.0";

        public string NoCie = "1";
        public string UserName = "admin";
        public string Password = "admin";

        private readonly TcpListener listener;
        private readonly string dataFolder = Path.Combine(Path.GetDirectoryName(typeof(AccountingServer).Assembly.Location), "data");
        private readonly List<string[]> invoices = new List<string[]>();

        public AccountingServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.Default))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.Default))
            {
                writer.AutoFlush = true;
                writer.WriteLine(WELCOME);
                string escape = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(',');
                    if (fields[0] == "LOGIN")
                        writer.WriteLine(line == "LOGIN," + NoCie + "," + UserName + "," + Password ? "LOGIN,OK" : "LOGIN,ERR,Invalid user or password");
                    else if (fields[0] == "ESCAPE" && fields.Length > 1 && fields[1].Length != 1)
                        writer.WriteLine("ESCAPE,ERR,\"The escape is one character\"");
                    else if (fields[0] == "ESCAPE")
                    {
                        escape = fields.Length > 1 ? fields[1] : null;
                        writer.WriteLine("ESCAPE,OK,\"\"");
                    }
                    else
                    {
                        string prefix = fields[0] + "," + (fields.Length > 1 ? fields[1] : "") + ",";
                        try
                        {
                            foreach (string answer in Answer(fields, prefix, escape))
                                writer.WriteLine(answer);
                        }
                        catch (Exception e)
                        {
                            writer.WriteLine(prefix + "ERR," + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The reply lines to a numbered request, computed in full first, so that an error is the
        /// only line; prefix is "n,command,".
        /// </summary>
        private List<string> Answer(string[] request, string prefix, string escape)
        {
            List<string> lines = new List<string> { prefix + "OK,BEGIN" };
            switch (request.Length > 1 ? request[1] : "")
            {
                case "R03":
                    lines.AddRange(ReadTable(request[2])[0].Select(name => "\"" + name + "\",C"));
                    lines.Add(prefix + "OK,END");
                    return lines;
                case "R01":
                    List<string[]> table = ReadTable(request[3]);
                    int index = FieldIndex(table[0], request[4]);
                    lines.AddRange(table.Skip(1).OrderBy(record => record[index], StringComparer.Ordinal).Select(record => string.Join(",", record)));
                    break;
                case "R09":
                    List<string[]> file = ReadTable(request[3]);
                    int[] columns = request.Skip(6).Select(name => FieldIndex(file[0], name)).ToArray();
                    lines.AddRange(file.Skip(1).Select(record => string.Join(",", columns.Select(column => record[column]))));
                    break;
                case "W05":
                    string data = string.Join(",", request.Skip(3));
                    if (data.Length == 0)
                        throw new Exception("No invoice data");
                    lock (invoices)
                    {
                        invoices.Add(new string[] { escape, data });
                        return new List<string> { prefix + "OK," + (1000 + invoices.Count) };
                    }
                default:
                    throw new Exception("Unknown command");
            }
            lines.Add(prefix + "OK,END," + (lines.Count - 1));
            return lines;
        }

        private List<string[]> ReadTable(string name)
        {
            string path = Path.Combine(dataFolder, Path.GetFileName(name) + ".csv");
            if (!File.Exists(path))
                throw new Exception("Unknown table " + name);
            return File.ReadAllLines(path).Select(line => line.Split(',')).ToList();
        }

        private static int FieldIndex(string[] header, string name)
        {
            int index = Array.IndexOf(header, name);
            if (index < 0)
                throw new Exception("Unknown field " + name);
            return index;
        }
    }
}
