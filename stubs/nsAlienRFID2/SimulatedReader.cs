/*
 * Stand-in for an Alien ALR-9900 RFID reader: a console program on a loopback TCP port speaking
 * the reader's text protocol (login, "get TagList", "get ReaderName", "set AutoMode",
 * "ExternalOutput?" and "ExternalOutput = n"; replies end with a NUL). The tags it "reads" come
 * from its standard input or a file, one a line: "<tag id> [antenna] [rssi dBm]"; a tag stays in
 * its tag list for the persist time after its line. "sleep <ms>" lines pace a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsAlienRFID2
{
    public class SimulatedAlienReader : IDisposable
    {
        class SeenTag { public string Id; public int Antenna; public double Rssi; public DateTime First, Last; public int Count; }

        readonly Dictionary<string, SeenTag> m_tags = new Dictionary<string, SeenTag>();
        readonly List<TcpClient> m_clients = new List<TcpClient>();
        readonly TcpListener m_listener;
        volatile bool m_disposed;

        public SimulatedAlienReader(int port, double persistSec)
        {
            PersistSec = persistSec;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;
        public double PersistSec { get; set; }
        public int ExternalOutput { get; private set; }

        public void ReadTag(string id, int antenna, double rssi)
        {
            lock (m_tags)
            {
                SeenTag t;
                if (!m_tags.TryGetValue(id, out t) || (DateTime.UtcNow - t.Last).TotalSeconds > PersistSec)
                    m_tags[id] = t = new SeenTag { Id = id, First = DateTime.UtcNow };
                t.Antenna = antenna;
                t.Rssi = rssi;
                t.Last = DateTime.UtcNow;
                t.Count++;
            }
        }

        void Accept()
        {
            try
            {
                while (!m_disposed)
                {
                    var client = m_listener.AcceptTcpClient();
                    lock (m_clients) m_clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                {
                    Reply(stream, "Username>");
                    string user = reader.ReadLine();
                    Reply(stream, "Password>");
                    string password = reader.ReadLine();
                    // The only login accepted is alien / password, fixed here, whereas a real
                    // Alien reader's username and password can be changed with its set commands.
                    if (user != "alien" || password != "password")
                    {
                        Reply(stream, "Error: Invalid login.");
                        return;
                    }
                    Reply(stream, "Alien>");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        Reply(stream, Answer(line.Trim()));
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                lock (m_clients) m_clients.Remove(client);
            }
        }

        string Answer(string command)
        {
            string c = command.ToLowerInvariant();
            if (c.StartsWith("get ")) c = c.Substring(4);
            if (c == "taglist") return TagList();
            // The name is fixed in this stub; a real reader answers with whatever ReaderName it
            // was set to.
            if (c == "readername") return "ReaderName = Alien RFID Reader (simulated)";
            // AutoMode is only echoed back and nothing is stored or started, unlike a real reader,
            // where AutoMode On begins its own autonomous read cycles.
            if (c.StartsWith("set automode")) return "AutoMode = " + command.Substring(command.IndexOf('=') + 1).Trim();
            if (c.StartsWith("set ")) c = c.Substring(4);
            if (c == "externaloutput?" || c == "externaloutput") return "ExternalOutput = " + ExternalOutput;
            int value;
            if (c.StartsWith("externaloutput") && c.Contains("=") && int.TryParse(c.Substring(c.IndexOf('=') + 1).Trim(), out value))
            {
                ExternalOutput = value;
                Console.Error.WriteLine("ExternalOutput = " + value);
                return "ExternalOutput = " + value;
            }
            return "Error: Unknown command \"" + command + "\"";
        }

        string TagList()
        {
            var now = DateTime.UtcNow;
            List<SeenTag> tags;
            lock (m_tags) tags = m_tags.Values.Where(t => (now - t.Last).TotalSeconds <= PersistSec).ToList();
            if (tags.Count == 0) return "(No Tags)";
            return string.Join("\r\n", tags.Select(t => string.Format(CultureInfo.InvariantCulture,
                "Tag:{0}, Disc:{1:yyyy/MM/dd HH:mm:ss}, Last:{2:yyyy/MM/dd HH:mm:ss}, Count:{3}, Ant:{4}, RSSI:{5}",
                t.Id, t.First, t.Last, t.Count, t.Antenna, t.Rssi)));
        }

        static void Reply(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text + "\r\n\0");
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            m_disposed = true;
            m_listener.Stop();
            lock (m_clients)
            {
                foreach (var c in m_clients) c.Close();
                m_clients.Clear();
            }
        }
    }

    static class Program
    {
        const string Usage =
@"nsAlienRFID2 - simulated Alien RFID reader
usage: mono nsAlienRFID2.exe --tcp <port> [--file <tags.txt>] [--persist <seconds>]
Tags come from the file, or else from standard input, one per line:
  <tag id> [antenna] [rssi dBm]     e.g.  E2003411B8020115 0 -45
'sleep <ms>' pauses. A tag stays in the reader's list for the persist time (default 3 s).
Port 0 picks a free port; the port is printed. Log in as alien / password. Ctrl+C ends.";

        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
            string value;
            int port;
            if (!options.TryGetValue("--tcp", out value) || !int.TryParse(value, out port))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            double persist = options.TryGetValue("--persist", out value) ? double.Parse(value, CultureInfo.InvariantCulture) : 3;
            using (var reader = new SimulatedAlienReader(port, persist))
            {
                Console.WriteLine("Alien reader listening on 127.0.0.1:{0}", reader.Port);
                var input = options.TryGetValue("--file", out value) ? new StreamReader(value) : Console.In;
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 0) continue;
                    if (p[0] == "sleep") { Thread.Sleep(int.Parse(p[1])); continue; }
                    reader.ReadTag(p[0], p.Length > 1 ? int.Parse(p[1]) : 0,
                        p.Length > 2 ? double.Parse(p[2], CultureInfo.InvariantCulture) : -40);
                    Console.Error.WriteLine("read tag " + p[0]);
                }
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
