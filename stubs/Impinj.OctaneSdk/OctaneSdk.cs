/*
 * Stand-in for Impinj's Octane SDK (Impinj.OctaneSdk, not served by any registry): the members
 * ImpinjRfidReader calls, talking to the simulated Speedway reader in SimulatedReader.cs over a
 * plain line protocol both share (client: SETTINGS, STATUS, START, STOP, RSHELL, CMD; reader: OK,
 * ERR, STATUS, TAG <epc> <antenna> <rssi>, KEEPALIVE, REPLY). A reader host name is looked up in
 * the environment variable OCTANE_READER_HOSTS ("host=address:port;..."), so
 * speedwayr-12-34-56.local can be pointed at 127.0.0.1; other names are connected at port 5084.
 * With link monitoring on, missing keepalives or a closed link raise ConnectionLost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Impinj.OctaneSdk
{
    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message) { }
        public OctaneSdkException(string message, Exception inner) : base(message, inner) { }
    }

    public enum AutoStartMode { None, Immediate, Periodic, GpiTrigger }

    public class KeepaliveConfig
    {
        public bool Enabled { get; set; }
        public uint PeriodInMs { get; set; } = 10000;
        public bool EnableLinkMonitorMode { get; set; }
        public ushort LinkDownThreshold { get; set; } = 3;
    }

    public class AutoStartConfig
    {
        public AutoStartMode Mode { get; set; }
    }

    public class ReportConfig
    {
        public bool IncludeAntennaPortNumber { get; set; }
        public bool IncludeFirstSeenTime { get; set; }
        public bool IncludePeakRssi { get; set; }
    }

    public class Settings
    {
        public KeepaliveConfig Keepalives { get; } = new KeepaliveConfig();
        public AutoStartConfig AutoStart { get; } = new AutoStartConfig();
        public bool HoldReportsOnDisconnect { get; set; }
        public ReportConfig Report { get; } = new ReportConfig();
    }

    public class AntennaStatus { public ushort PortNumber { get; set; } public bool IsConnected { get; set; } }
    public class GpiStatus { public ushort PortNumber { get; set; } public bool State { get; set; } }
    public class AntennaHubStatus { public ushort HubId { get; set; } public bool Connected { get; set; } public bool Fault { get; set; } }

    public class Status
    {
        public List<AntennaStatus> Antennas { get; } = new List<AntennaStatus>();
        public List<GpiStatus> Gpis { get; } = new List<GpiStatus>();
        public List<AntennaHubStatus> AntennaHubs { get; } = new List<AntennaHubStatus>();
        public double TemperatureInCelsius { get; set; }
        public bool IsSingulating { get; set; }
        public bool IsConnected { get; set; }
    }

    public class TagData
    {
        readonly string m_hex;
        public TagData(string hex) { m_hex = hex.ToUpperInvariant(); }
        public string ToHexString() { return m_hex; }
        public override string ToString() { return m_hex; }
    }

    public class Tag
    {
        public TagData Epc { get; set; }
        public ushort AntennaPortNumber { get; set; }
        public double PeakRssiInDbm { get; set; }
    }

    public class TagReport : IEnumerable<Tag>
    {
        public List<Tag> Tags { get; } = new List<Tag>();
        public IEnumerator<Tag> GetEnumerator() { return Tags.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Tags.GetEnumerator(); }
    }

    /// <summary>
    /// One line link to the reader: TAG and KEEPALIVE lines go to the callbacks, every other line
    /// answers the request waiting for it.
    /// </summary>
    class Link
    {
        readonly TcpClient m_client;
        readonly StreamWriter m_writer;
        readonly object m_lock = new object();
        readonly Queue<string> m_replies = new Queue<string>();
        public Action<string> Unsolicited;
        public Action Closed;
        volatile bool m_closing;

        public Link(string host)
        {
            string address = host;
            int port = 5084;
            string map = Environment.GetEnvironmentVariable("OCTANE_READER_HOSTS") ?? "";
            foreach (string entry in map.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = entry.Split('=');
                if (kv.Length != 2 || !kv[0].Trim().Equals(host, StringComparison.OrdinalIgnoreCase)) continue;
                var ap = kv[1].Trim().Split(':');
                address = ap[0];
                if (ap.Length > 1) port = int.Parse(ap[1], CultureInfo.InvariantCulture);
            }
            try
            {
                m_client = new TcpClient();
                m_client.Connect(address, port);
            }
            catch (Exception ex)
            {
                throw new OctaneSdkException(string.Format("Failed to connect to reader \"{0}\" ({1}:{2}): {3}", host, address, port, ex.Message), ex);
            }
            var stream = m_client.GetStream();
            m_writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
            new Thread(() => Read(new StreamReader(stream, Encoding.ASCII))) { IsBackground = true, Name = "Octane link" }.Start();
        }

        void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("TAG ") || line == "KEEPALIVE") { Unsolicited?.Invoke(line); continue; }
                    lock (m_lock) { m_replies.Enqueue(line); Monitor.PulseAll(m_lock); }
                }
            }
            catch (Exception) { }
            lock (m_lock) Monitor.PulseAll(m_lock);
            if (!m_closing) Closed?.Invoke();
        }

        public string Request(string line)
        {
            lock (m_lock)
            {
                m_replies.Clear();
                try { m_writer.WriteLine(line); }
                catch (Exception ex) { throw new OctaneSdkException("Reader link failed: " + ex.Message, ex); }
                if (m_replies.Count == 0) Monitor.Wait(m_lock, 5000);
                if (m_replies.Count == 0) throw new OctaneSdkException("No reply from the reader to " + line.Split(' ')[0]);
                string reply = m_replies.Dequeue();
                if (reply.StartsWith("ERR")) throw new OctaneSdkException(reply.Substring(3).Trim());
                return reply;
            }
        }

        public void Close()
        {
            m_closing = true;
            m_client.Close();
        }
    }

    public class RShellEngine
    {
        Link m_link;

        /// <summary>
        /// The timeoutMs argument is ignored here. The connection waits as long as
        /// TcpClient.Connect does, and each request waits up to 5 seconds. The Octane SDK uses this
        /// timeout.
        /// </summary>
        public void Open(string address, string user, string password, int timeoutMs)
        {
            m_link = new Link(address);
            m_link.Request(string.Format("RSHELL {0} {1}", user, password));
        }

        /// <summary>
        /// Runs one command in the reader's shell; reply is what the reader answered.
        /// </summary>
        public void Send(string command, out string reply)
        {
            if (m_link == null) throw new OctaneSdkException("RShell is not open.");
            reply = m_link.Request("CMD " + command);
            if (reply.StartsWith("REPLY ")) reply = reply.Substring(6);
        }

        public void Close()
        {
            m_link?.Close();
            m_link = null;
        }
    }

    public class ImpinjReader
    {
        public delegate void ConnectionLostHandler(ImpinjReader reader);
        public delegate void KeepaliveHandler(ImpinjReader reader);
        public delegate void TagsReportedHandler(ImpinjReader sender, TagReport report);

        public event ConnectionLostHandler ConnectionLost;
        public event KeepaliveHandler KeepaliveReceived;
        public event TagsReportedHandler TagsReported;

        Link m_link;
        Timer m_monitor;
        DateTime m_lastKeepalive;
        Settings m_settings = new Settings();

        public string Address { get; private set; }
        public bool IsConnected { get { return m_link != null; } }
        public RShellEngine RShell { get; } = new RShellEngine();

        public void Connect(string address)
        {
            Disconnect();
            Address = address;
            var link = new Link(address);
            link.Unsolicited = line => OnLine(line);
            link.Closed = () => Lost(link);
            m_link = link;
            m_lastKeepalive = DateTime.UtcNow;
        }

        void OnLine(string line)
        {
            if (line == "KEEPALIVE")
            {
                m_lastKeepalive = DateTime.UtcNow;
                KeepaliveReceived?.Invoke(this);
                return;
            }
            var p = line.Split(' ');
            var report = new TagReport();
            report.Tags.Add(new Tag
            {
                Epc = new TagData(p[1]),
                AntennaPortNumber = ushort.Parse(p[2], CultureInfo.InvariantCulture),
                PeakRssiInDbm = double.Parse(p[3], CultureInfo.InvariantCulture)
            });
            TagsReported?.Invoke(this, report);
        }

        void Lost(Link link)
        {
            if (link != m_link) return;
            m_link = null;
            m_monitor?.Dispose();
            m_monitor = null;
            link.Close();
            ConnectionLost?.Invoke(this);
        }

        Link Checked()
        {
            var link = m_link;
            if (link == null) throw new OctaneSdkException("Not connected to a reader.");
            return link;
        }

        /// <summary>
        /// This stub does not ask the reader. It only checks that a link exists and returns a new
        /// Settings with this file's defaults: keepalives off, a 10000 ms period, a link-down
        /// threshold of 3, and autostart None. The Octane SDK queries the connected reader for its
        /// default settings.
        /// </summary>
        public Settings QueryDefaultSettings()
        {
            Checked();
            return new Settings();
        }

        /// <summary>
        /// Only the keepalive period (0 when keepalives are off), the autostart mode and the hold
        /// flag reach the reader. The Report flags are never sent, and OnLine always fills in the
        /// antenna port and peak RSSI whatever they say. In the Octane SDK, a field is reported
        /// only when its Include flag is set.
        /// </summary>
        public void ApplySettings(Settings settings)
        {
            var link = Checked();
            link.Request(string.Format(CultureInfo.InvariantCulture, "SETTINGS keepalive={0} autostart={1} hold={2}",
                settings.Keepalives.Enabled ? settings.Keepalives.PeriodInMs : 0, settings.AutoStart.Mode, settings.HoldReportsOnDisconnect ? 1 : 0));
            m_settings = settings;
            m_monitor?.Dispose();
            m_monitor = null;
            if (settings.Keepalives.Enabled && settings.Keepalives.EnableLinkMonitorMode)
            {
                long limit = (long)settings.Keepalives.PeriodInMs * Math.Max((ushort)1, settings.Keepalives.LinkDownThreshold);
                m_lastKeepalive = DateTime.UtcNow;
                m_monitor = new Timer(_ => { if ((DateTime.UtcNow - m_lastKeepalive).TotalMilliseconds > limit) Lost(link); },
                    null, settings.Keepalives.PeriodInMs, settings.Keepalives.PeriodInMs);
            }
        }

        /// <summary>
        /// "STATUS singulating=1 temp=35 antennas=1:1,2:0 gpis=1:0"
        /// </summary>
        public Status QueryStatus()
        {
            string reply = Checked().Request("STATUS");
            var status = new Status { IsConnected = true };
            foreach (string field in reply.Split(' ').Skip(1))
            {
                var kv = field.Split('=');
                if (kv.Length != 2) continue;
                var pairs = kv[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':')).Where(x => x.Length == 2);
                switch (kv[0])
                {
                    case "singulating": status.IsSingulating = kv[1] == "1"; break;
                    case "temp": status.TemperatureInCelsius = double.Parse(kv[1], CultureInfo.InvariantCulture); break;
                    case "antennas":
                        foreach (var x in pairs) status.Antennas.Add(new AntennaStatus { PortNumber = ushort.Parse(x[0]), IsConnected = x[1] == "1" });
                        break;
                    case "gpis":
                        foreach (var x in pairs) status.Gpis.Add(new GpiStatus { PortNumber = ushort.Parse(x[0]), State = x[1] == "1" });
                        break;
                }
            }
            return status;
        }

        public void Start()
        {
            Checked().Request("START");
        }

        public void Stop()
        {
            m_link?.Request("STOP");
        }

        public void Disconnect()
        {
            var link = m_link;
            m_link = null;
            m_monitor?.Dispose();
            m_monitor = null;
            link?.Close();
        }
    }
}
