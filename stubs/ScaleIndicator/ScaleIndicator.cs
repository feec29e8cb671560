/*
 * Stand-in for a truck-scale weight indicator, the serial or TCP device GenLib's scale drivers
 * read. It sends the continuous output frames of the model it is told, carrying the weights (and
 * motion, net/gross) it reads from its standard input or a file, one reading per line:
 *     <amount> [unit] [M] [N]      e.g. "12340 kg", "12.5 t M" (moving), "800 kg N" (net)
 * The current reading is sent every interval until the next line arrives. Bilanciai MPP answers
 * polls instead ("MP\r" -> weight reply, "MC\r" -> "OK"). Bytes the driver sends back (ACK, NAK)
 * are counted and logged to stderr. Model "genv" stands in for a GenV arm-lift counter the same
 * way: the amount is the lift count it sends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScaleIndicator
{
    public class Reading
    {
        public float Amount;
        public string Unit = "kg";
        public bool Motion;
        public bool Net;

        public static Reading Parse(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var r = new Reading { Amount = float.Parse(parts[0], CultureInfo.InvariantCulture) };
            foreach (var p in parts.Skip(1))
            {
                if (p == "M") r.Motion = true;
                else if (p == "N") r.Net = true;
                else r.Unit = p;
            }
            return r;
        }
    }

    /// <summary>
    /// Frame layouts of each model, as the indicators' manuals give them.
    /// </summary>
    public static class Frames
    {
        public static readonly string[] Models =
        {
            "general", "cardinal", "e1205", "gedge", "pm1800", "rinstrum", "ind570", "vishay1300",
            "d400-cb", "d400-ext", "d400-mpp", "genv"
        };

        static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// One continuous frame; null for models that only answer polls.
        /// </summary>
        public static byte[] Build(string model, Reading r, byte sequence)
        {
            string sign = r.Amount < 0 ? "-" : " ";
            float abs = Math.Abs(r.Amount);
            switch (model)
            {
                case "general": // "ST,GS,+ 1234.5kg": stable/unstable, gross/net, sign, weight, unit
                    return Ascii(string.Format("{0},{1},{2}{3,7}{4}\r\n", r.Motion ? "US" : "ST", r.Net ? "NT" : "GS",
                        r.Amount < 0 ? "-" : "+", F(abs), r.Unit));
                case "cardinal": // STX status weight unit ETX CR LF
                    return Ascii(string.Format("\x02U {0,6} {1}  \x03\r\n", F(r.Amount), r.Unit));
                case "e1205": // NUL, scale id, then weight and unit as the last two fields
                    return Ascii(string.Format("\x001H    {0} {1}\r\n", F(r.Amount), r.Unit));
                case "gedge": // STX weight unit G/N ETX CR LF
                    return Ascii(string.Format("\x02{0,8}{1}{2}\x03\r\n", F(r.Amount), r.Unit, r.Net ? 'N' : 'G'));
                case "pm1800": // STX status, weight, unit, CR, ETX (12 characters between STX and ETX)
                    return Ascii(string.Format("\x02{0}{1,6} {2,-3}\r\x03", r.Motion ? 'M' : r.Net ? 'N' : 'G', F(r.Amount), r.Unit));
                case "rinstrum": // STX sign weight(7) S1 S2 S3 S4 units(3) ETX
                    return Ascii(string.Format("\x02{0}{1,7}{2}{3} -{4,3}\x03", sign, F(abs), r.Net ? 'N' : 'G',
                        r.Motion ? 'M' : ' ', r.Motion ? "" : r.Unit));
                case "ind570":
                    return Ind570(r);
                case "vishay1300":
                    return Vishay(r, sequence);
                case "d400-cb": // status, terminal, 5-digit weight, CR LF
                    return Ascii(string.Format("{0}1{1:00000}\r\n", r.Motion ? 'M' : 'S', (int)r.Amount));
                case "genv": // GenV arm-lift counter: STX "BU", the lift count in four digits, ETX LF CR
                    return Ascii(string.Format("\u0002BU{0:0000}\u0003\n\r", (int)r.Amount));
                case "d400-ext": // display mode, net(9), tare(9), space, unit(2), 5 spare
                    return Ascii(string.Format("{0}{1,9}{2,9} {3,-2}     \r\n", r.Net ? "NT" : "GS", F(r.Amount), 0, r.Unit));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Answer to a poll, or null: Bilanciai MPP "MP" gives the stored weight, "MC" gives OK.
        /// </summary>
        public static byte[] Reply(string model, string request, Reading r)
        {
            if (model != "d400-mpp") return null;
            if (request == "MC") return Ascii("OK\r\n");
            if (request != "MP") return null;
            return Ascii(string.Format("   {0,-7}{1,8}{2,-2}20\r\n", r.Motion ? "NO STAB" : r.Net ? "NET" : "GROSS", F(r.Amount), r.Unit));
        }

        /// <summary>
        /// Standard continuous output: STX SWA SWB SWC weight(6) tare(6) CR checksum.
        /// </summary>
        static byte[] Ind570(Reading r)
        {
            int decimals = 0;
            while (decimals < 3 && Math.Abs(r.Amount * Math.Pow(10, decimals) % 1) > 1e-4) decimals++;
            int unitCode = r.Unit == "g" ? 1 : r.Unit == "t" ? 2 : r.Unit == "ton" ? 6 : 0;
            int swa = 0x20 | (2 + decimals);
            int swb = 0x20 | (r.Net ? 1 : 0) | (r.Amount < 0 ? 2 : 0) | (r.Motion ? 8 : 0) | (r.Unit == "kg" ? 0x10 : 0);
            var text = string.Format("\x02{0}{1}{2}{3:000000}000000\r", (char)swa, (char)swb, (char)(0x20 | unitCode),
                (int)Math.Round(Math.Abs(r.Amount) * Math.Pow(10, decimals)));
            int sum = text.Sum(c => c) & 0x7F;
            return Ascii(text + (char)((-sum) & 0x7F));
        }

        /// <summary>
        /// SOH, byte count 0x000A, 0x81, sequence, record id, version, weight id (0 net, 1 gross),
        /// status, weight as four bytes (24-bit signed), checksum of the bytes after SOH.
        /// </summary>
        static byte[] Vishay(Reading r, byte sequence)
        {
            int w = (int)r.Amount & 0xFFFFFF;
            var p = new byte[] { 1, 0, 10, 0x81, sequence, 0, 0, (byte)(r.Net ? 0 : 1), 0, 0, (byte)(w >> 16), (byte)(w >> 8), (byte)w, 0 };
            p[13] = (byte)p.Skip(1).Take(12).Sum(b => b);
            return p;
        }

        static byte[] Ascii(string s) => s.Select(c => (byte)c).ToArray();
    }

    /// <summary>
    /// Serves one model's frames to every client of a loopback TCP port, or to a serial device.
    /// </summary>
    public class Indicator : IDisposable
    {
        private readonly string m_model;
        private readonly int m_intervalMs;
        private readonly List<Stream> m_links = new List<Stream>();
        private TcpListener m_listener;
        private SerialPort m_serial;
        private readonly Timer m_timer;
        private byte m_sequence;
        private volatile bool m_disposed;

        public Indicator(string model, int intervalMs)
        {
            if (!Frames.Models.Contains(model)) throw new ArgumentException("Unknown model: " + model);
            m_model = model;
            m_intervalMs = intervalMs;
            m_timer = new Timer(_ => SendFrame(), null, 0, intervalMs);
        }

        public Reading Current { get; set; } = new Reading();
        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        /// <summary>
        /// Everything the connected driver sent back.
        /// </summary>
        public List<byte> Received { get; } = new List<byte>();

        public void ListenTcp(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (!m_disposed) AddLink(m_listener.AcceptTcpClient().GetStream());
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void OpenSerial(string device, int baud)
        {
            try
            {
                m_serial = new SerialPort(device, baud) { ReadTimeout = 200 };
                m_serial.Open();
                AddLink(m_serial.BaseStream);
            }
            catch (IOException)
            {
                // Mono cannot open a pty as a serial port (it has no modem lines): use it as a file.
                AddLink(new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1));
            }
        }

        private void AddLink(Stream link)
        {
            lock (m_links) m_links.Add(link);
            new Thread(() => ReadLink(link)) { IsBackground = true }.Start();
        }

        private void ReadLink(Stream link)
        {
            var request = new StringBuilder();
            var buffer = new byte[256];
            while (!m_disposed)
            {
                int n;
                try { n = link.Read(buffer, 0, buffer.Length); }
                catch (TimeoutException) { continue; }
                catch (Exception) { break; }
                if (n == 0) break;
                for (int i = 0; i < n; i++)
                {
                    lock (Received) Received.Add(buffer[i]);
                    if (buffer[i] != '\r') { request.Append((char)buffer[i]); continue; }
                    var reply = Frames.Reply(m_model, request.ToString().Trim('\x06', '\x15'), Current);
                    request.Clear();
                    if (reply != null) Write(link, reply);
                }
                Console.Error.WriteLine("received: " + BitConverter.ToString(buffer, 0, n));
            }
            lock (m_links) m_links.Remove(link);
        }

        private void SendFrame()
        {
            var frame = Frames.Build(m_model, Current, m_sequence++);
            if (frame == null) return;
            Stream[] links;
            lock (m_links) links = m_links.ToArray();
            foreach (var link in links) Write(link, frame);
        }

        private void Write(Stream link, byte[] data)
        {
            try
            {
                lock (link) { link.Write(data, 0, data.Length); link.Flush(); }
            }
            catch (Exception)
            {
                lock (m_links) m_links.Remove(link);
            }
        }

        public void Dispose()
        {
            m_disposed = true;
            m_timer.Dispose();
            m_listener?.Stop();
            lock (m_links)
            {
                foreach (var link in m_links) link.Dispose();
                m_links.Clear();
            }
            m_serial?.Dispose();
        }
    }

    static class Program
    {
        const string Usage =
@"ScaleIndicator - weight-indicator stand-in
usage: mono ScaleIndicator.exe <model> (--tcp <port> | --serial <device> [--baud <n>])
                                [--interval <ms>] [--file <readings.txt>]
models: general (Avery/CustomGeneral, Elphinstone, LoadRite LR920, Iconix LC44, DigiSens Metiron,
        Nuweigh JAC320/SB400 and JAC350), cardinal, e1205, gedge, pm1800, rinstrum, ind570,
        vishay1300, d400-cb, d400-ext, d400-mpp (Bilanciai D400: CB, extended, polled MPP),
        genv (GenV arm-lift counter: the amount is the lift count)
Readings come from the file, or else from standard input, one per line:
  <amount> [unit] [M] [N]     e.g.  12340 kg    12.5 t M    800 kg N
(M = moving, N = net; the unit defaults to kg). Each is sent every interval (default 200 ms)
until the next; at the end of a file the last one stays. Ctrl+C ends.
example: mono ScaleIndicator.exe rinstrum --tcp 4001  (then a TCP scale on 127.0.0.1:4001)";

        static int Main(string[] args)
        {
            try
            {
                var options = new Dictionary<string, string>();
                for (int i = 1; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
                string value;
                int interval = options.TryGetValue("--interval", out value) ? int.Parse(value) : 200;
                using (var indicator = new Indicator(args[0], interval))
                {
                    if (options.TryGetValue("--tcp", out value)) indicator.ListenTcp(int.Parse(value));
                    else indicator.OpenSerial(options["--serial"], options.TryGetValue("--baud", out value) ? int.Parse(value) : 9600);
                    var input = options.TryGetValue("--file", out value) ? new StreamReader(value) : Console.In;
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        indicator.Current = Reading.Parse(line);
                        Console.Error.WriteLine("now sending: " + line.Trim());
                        if (input != Console.In) Thread.Sleep(interval);
                    }
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is KeyNotFoundException || ex is ArgumentException || ex is FormatException)
            {
                if (!(ex is IndexOutOfRangeException)) Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            return 0;
        }
    }
}
