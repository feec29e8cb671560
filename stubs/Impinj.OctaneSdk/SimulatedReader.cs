/*
 * Stand-in for an Impinj Speedway reader: a console program on a loopback TCP port speaking the
 * line protocol of this project's OctaneSdk.cs. While started (START, or SETTINGS with
 * autostart=Immediate) it reports every tag in view every half second as "TAG <epc> <antenna>
 * <rssi>", and sends KEEPALIVE at the period SETTINGS asked for. The tags come from its standard
 * input or a file, one a line: "<epc> [antenna] [rssi dBm]"; a tag stays in view for the persist
 * time after its line ("sleep <ms>" lines pace a file). RSHELL takes root / impinj; "CMD reboot"
 * answers with success and drops every client, as a rebooting reader does.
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

namespace Impinj.OctaneSdk
{
    public class SimulatedSpeedway : IDisposable
    {
        class InView { public string Epc; public int Antenna; public double Rssi; public DateTime Last; }
        class Client { public TcpClient Tcp; public StreamWriter Writer; public bool Started; public int KeepaliveMs; public DateTime LastKeepalive; }

        readonly Dictionary<string, InView> m_tags = new Dictionary<string, InView>();
        readonly List<Client> m_clients = new List<Client>();
        readonly TcpListener m_listener;
        readonly Timer m_timer;
        volatile bool m_disposed;

        public SimulatedSpeedway(int port, double persistSec)
        {
            PersistSec = persistSec;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            m_timer = new Timer(_ => Tick(), null, 500, 500);
        }

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;
        public double PersistSec { get; set; }
        public int RebootCount { get; private set; }

        public void ReadTag(string epc, int antenna, double rssi)
        {
            lock (m_tags) m_tags[epc] = new InView { Epc = epc, Antenna = antenna, Rssi = rssi, Last = DateTime.UtcNow };
            Tick();
        }

        void Accept()
        {
            try
            {
                while (!m_disposed)
                {
                    var tcp = m_listener.AcceptTcpClient();
                    var stream = tcp.GetStream();
                    var client = new Client { Tcp = tcp, Writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true } };
                    lock (m_clients) m_clients.Add(client);
                    new Thread(() => Serve(client, new StreamReader(stream, Encoding.ASCII))) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Serve(Client client, StreamReader reader)
        {
            bool shell = false;
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var p = line.Split(' ');
                    string reply;
                    switch (p[0])
                    {
                        case "SETTINGS":
                            foreach (var kv in p.Skip(1).Select(x => x.Split('=')).Where(x => x.Length == 2))
                            {
                                if (kv[0] == "keepalive") client.KeepaliveMs = int.Parse(kv[1]);
                                if (kv[0] == "autostart" && kv[1] == "Immediate") client.Started = true;
                            }
                            client.LastKeepalive = DateTime.UtcNow;
                            reply = "OK";
                            break;
                        case "STATUS":
                            // The temperature and the antenna and GPI states in this reply are
                            // fixed, unlike a real reader, whose status reports its measured
                            // temperature and the antennas actually connected; only the
                            // singulating flag changes, following START, STOP and SETTINGS
                            // autostart.
                            reply = string.Format("STATUS singulating={0} temp=38 antennas=1:1,2:1,3:0,4:0 gpis=1:0,2:0,3:0,4:0", client.Started ? 1 : 0);
                            break;
                        case "START": client.Started = true; reply = "OK"; break;
                        case "STOP": client.Started = false; reply = "OK"; break;
                        case "RSHELL":
                            shell = p.Length == 3 && p[1] == "root" && p[2] == "impinj";
                            reply = shell ? "OK" : "ERR Login failed.";
                            break;
                        case "CMD":
                            if (!shell) { reply = "ERR Not logged in."; break; }
                            if (p.Length > 1 && p[1] == "reboot")
                            {
                                Send(client, "REPLY <RShellCmdReply>StatusCode=0,Success</RShellCmdReply>");
                                Console.Error.WriteLine("rebooting");
                                RebootCount++;
                                // A real reader stays unreachable while it reboots, but here the
                                // listener keeps accepting, so a client whose socket was just
                                // closed can reconnect at once.
                                DropAll();
                                return;
                            }
                            reply = "REPLY <RShellCmdReply>StatusCode=1,Unknown command</RShellCmdReply>";
                            break;
                        default: reply = "ERR Unknown request " + p[0]; break;
                    }
                    Send(client, reply);
                }
            }
            catch (Exception) { }
            lock (m_clients) m_clients.Remove(client);
            client.Tcp.Close();
        }

        void Tick()
        {
            var now = DateTime.UtcNow;
            List<InView> tags;
            lock (m_tags) tags = m_tags.Values.Where(t => (now - t.Last).TotalSeconds <= PersistSec).ToList();
            Client[] clients;
            lock (m_clients) clients = m_clients.ToArray();
            foreach (var c in clients)
            {
                if (c.KeepaliveMs > 0 && (now - c.LastKeepalive).TotalMilliseconds >= c.KeepaliveMs)
                {
                    c.LastKeepalive = now;
                    Send(c, "KEEPALIVE");
                }
                if (!c.Started) continue;
                foreach (var t in tags)
                    Send(c, string.Format(CultureInfo.InvariantCulture, "TAG {0} {1} {2}", t.Epc, t.Antenna, t.Rssi));
            }
        }

        static void Send(Client c, string line)
        {
            try { lock (c) c.Writer.WriteLine(line); }
            catch (Exception) { }
        }

        void DropAll()
        {
            lock (m_clients)
            {
                foreach (var c in m_clients) c.Tcp.Close();
                m_clients.Clear();
            }
        }

        public void Dispose()
        {
            m_disposed = true;
            m_timer.Dispose();
            m_listener.Stop();
            DropAll();
        }
    }

    static class Program
    {
        const string Usage =
@"Impinj.OctaneSdk - simulated Impinj Speedway reader
usage: mono Impinj.OctaneSdk.exe --tcp <port> [--file <tags.txt>] [--persist <seconds>]
Tags come from the file, or else from standard input, one per line:
  <epc> [antenna] [rssi dBm]     e.g.  300833B2DDD9014000000001 1 -42
'sleep <ms>' pauses. A tag stays in view for the persist time (default 3 s). Port 0 picks a
free port; the port is printed. Point the library at it with
  OCTANE_READER_HOSTS=speedwayr-12-34-56.local=127.0.0.1:<port>";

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
            using (var reader = new SimulatedSpeedway(port, persist))
            {
                Console.WriteLine("Speedway reader listening on 127.0.0.1:{0}", reader.Port);
                var input = options.TryGetValue("--file", out value) ? new StreamReader(value) : Console.In;
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 0) continue;
                    if (p[0] == "sleep") { Thread.Sleep(int.Parse(p[1])); continue; }
                    reader.ReadTag(p[0], p.Length > 1 ? int.Parse(p[1]) : 1,
                        p.Length > 2 ? double.Parse(p[2], CultureInfo.InvariantCulture) : -40);
                    Console.Error.WriteLine("read tag " + p[0]);
                }
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
