/*
 * Stand-in for an MTData in-vehicle box: a console program that serves the shell link of this
 * project's ShellAPI.cs on a loopback TCP port, and takes the serial-mode command
 * ("<baud> raw -echo\r") on its configuration port (5505 as on the box). It sends its GPS position
 * every second, input changes as they come, and serial bytes (COM B1) only once pass-through mode
 * was set. What happens comes from its standard input or a file, one a line:
 *   gps <latitude> <longitude> [km/h] [heading]   signed decimal degrees
 *   input <1|0> <1|0> <1|0> <1|0>                 the four digital inputs
 *   serial <text>                                  bytes on COM B1 (\r \n \xHH escapes)
 *   sleep <ms>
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

namespace MTData
{
    public class SimulatedBox : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly List<StreamWriter> m_clients = new List<StreamWriter>();
        readonly TcpListener m_shell;
        readonly TcpListener m_config;
        readonly Timer m_gpsTimer;
        volatile bool m_disposed;
        string m_gps;

        /// <summary>
        /// configPort below 0: no configuration port, pass-through is on from the start.
        /// </summary>
        public SimulatedBox(IPAddress address, int shellPort, int configPort)
        {
            m_shell = new TcpListener(address, shellPort);
            m_shell.Start();
            new Thread(AcceptShell) { IsBackground = true }.Start();
            if (configPort >= 0)
            {
                m_config = new TcpListener(address, configPort);
                m_config.Start();
                new Thread(AcceptConfig) { IsBackground = true }.Start();
            }
            else PassThroughBaud = 9600;
            m_gpsTimer = new Timer(_ => { if (m_gps != null) Broadcast(m_gps); }, null, 1000, 1000);
        }

        public int ShellPort => ((IPEndPoint)m_shell.LocalEndpoint).Port;
        /// <summary>
        /// The baud rate pass-through was set to; 0 until then.
        /// </summary>
        public int PassThroughBaud { get; private set; }

        public void SetPosition(double lat, double lng, double kmh, double heading)
        {
            // The satellite count of 8 and altitude of 35 are fixed, and the timestamp is the
            // host's current UTC time, unlike a real box, whose GPS fix reports measured values.
            m_gps = string.Format(Inv, "GPS {0:F5} {1:F5} {2} {3} 8 35 {4:yyyyMMddHHmmss}", ToDdmm(lat), ToDdmm(lng), kmh, heading, DateTime.UtcNow);
            Broadcast(m_gps);
        }

        static double ToDdmm(double degrees)
        {
            double abs = Math.Abs(degrees), whole = Math.Floor(abs);
            return Math.Sign(degrees) * (whole * 100 + (abs - whole) * 60);
        }

        public void SetInputs(bool i1, bool i2, bool i3, bool i4)
        {
            Broadcast(string.Format("INPUT {0} {1} {2} {3}", i1 ? 1 : 0, i2 ? 1 : 0, i3 ? 1 : 0, i4 ? 1 : 0));
        }

        public void SerialIn(byte[] data)
        {
            if (PassThroughBaud == 0)
            {
                Console.Error.WriteLine("serial data dropped: pass-through mode is not set");
                return;
            }
            Broadcast("SERIAL " + BitConverter.ToString(data).Replace('-', ' '));
        }

        void Broadcast(string line)
        {
            StreamWriter[] clients;
            lock (m_clients) clients = m_clients.ToArray();
            foreach (var c in clients)
            {
                try { lock (c) c.WriteLine(line); }
                catch (Exception) { lock (m_clients) m_clients.Remove(c); }
            }
        }

        void AcceptShell()
        {
            try
            {
                while (!m_disposed)
                {
                    var client = m_shell.AcceptTcpClient();
                    lock (m_clients) m_clients.Add(new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true });
                    Console.Error.WriteLine("shell client connected");
                    if (m_gps != null) Broadcast(m_gps);
                }
            }
            catch (Exception) { }
        }

        void AcceptConfig()
        {
            try
            {
                while (!m_disposed)
                {
                    using (var client = m_config.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    {
                        var command = new StringBuilder();
                        int c;
                        while ((c = reader.Read()) >= 0 && c != '\r') command.Append((char)c);
                        var p = command.ToString().Trim().Split(' ');
                        int baud;
                        if (p.Length == 3 && p[1] == "raw" && p[2] == "-echo" && int.TryParse(p[0], out baud))
                        {
                            PassThroughBaud = baud;
                            Console.Error.WriteLine("COM B1 in pass-through mode at " + baud);
                        }
                        else Console.Error.WriteLine("unknown serial-mode command: " + command);
                    }
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            m_disposed = true;
            m_gpsTimer.Dispose();
            m_shell.Stop();
            m_config?.Stop();
            lock (m_clients)
            {
                foreach (var c in m_clients) try { c.BaseStream.Close(); } catch (Exception) { }
                m_clients.Clear();
            }
        }

        /// <summary>
        /// "\r", "\n" and "\xHH" escapes in text become their bytes.
        /// </summary>
        public static byte[] Unescape(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char e = text[++i];
                    if (e == 'r') { bytes.Add(13); continue; }
                    if (e == 'n') { bytes.Add(10); continue; }
                    if (e == 'x' && i + 2 < text.Length) { bytes.Add(byte.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber)); i += 2; continue; }
                }
                bytes.Add((byte)text[i]);
            }
            return bytes.ToArray();
        }
    }

    static class Program
    {
        const string Usage =
@"MTData.Shell - simulated MTData box
usage: mono MTData.Shell.exe [--address <ip>] [--port <shell port>] [--config-port <port>] [--file <events.txt>]
The shell link listens on --port (default 5506; 0 picks a free one, printed) and the serial-mode
command on --config-port (default 5505), both at --address (default 127.0.0.1). Point the program's
MTDataShellAddress at the address, and give the library the shell port as MTDATA_SHELL_PORT.
Events come from the file, or else from standard input, one per line:
  gps <lat> <lon> [km/h] [heading]    input 1 0 0 0    serial \x02BU0001\x03\n\r    sleep 500";

        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
            string value;
            try
            {
                var address = IPAddress.Parse(options.TryGetValue("--address", out value) ? value : "127.0.0.1");
                int port = options.TryGetValue("--port", out value) ? int.Parse(value) : 5506;
                int configPort = options.TryGetValue("--config-port", out value) ? int.Parse(value) : 5505;
                using (var box = new SimulatedBox(address, port, configPort))
                {
                    Console.WriteLine("MTData box: shell link on {0}:{1}, serial-mode command on port {2}", address, box.ShellPort, configPort);
                    var input = options.TryGetValue("--file", out value) ? new StreamReader(value) : Console.In;
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        var p = line.Trim().Split(new[] { ' ' }, 2);
                        var a = p.Length > 1 ? p[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                        switch (p[0])
                        {
                            case "gps":
                                box.SetPosition(double.Parse(a[0], Inv()), double.Parse(a[1], Inv()),
                                    a.Length > 2 ? double.Parse(a[2], Inv()) : 0, a.Length > 3 ? double.Parse(a[3], Inv()) : 0);
                                break;
                            case "input": box.SetInputs(a[0] == "1", a[1] == "1", a[2] == "1", a[3] == "1"); break;
                            case "serial": box.SerialIn(SimulatedBox.Unescape(p.Length > 1 ? p[1] : "")); break;
                            case "sleep": Thread.Sleep(int.Parse(a[0])); break;
                            case "": break;
                            default: Console.Error.WriteLine("unknown event: " + line); break;
                        }
                    }
                    Thread.Sleep(Timeout.Infinite);
                }
                return 0;
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is SocketException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
        }

        static CultureInfo Inv() => CultureInfo.InvariantCulture;
    }
}
