/*
 * Stand-in for a Moxa ioLogik I/O controller's REST relay API, on a loopback port: a plain
 * device that keeps eight relays (0-7) in memory.
 *   GET /api/slot/0/io/relay  answers {"slot":0,"io":{"relay":[{"relayIndex":0,...,"relayStatus":0},...]}}
 *   PUT /api/slot/0/io/relay  takes the same shape and sets the status of each relay it names;
 *                             answers {} or {"error":{"message":...,"code":...}}.
 * Usage: mono MoxaIoLogik.exe [port]   (default 8082; 0 picks a free one). Point the traffic
 * light's controller address at 127.0.0.1:<port>. Each relay change is printed; it serves until stopped (Ctrl+C or a signal).
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MoxaIoLogik
{
    /// <summary>
    /// Keeps eight relay states and their change counters in memory behind a loopback HttpListener,
    /// answering each request on one background thread through Handle. Handle returns null for any
    /// other path, which goes out as an empty 404. A PUT applies its entries one by one through
    /// SetRelay, so entries before a bad one stay set when the error answer goes out. Any other
    /// method reports every relay. SetRelay counts and announces only real changes, raising
    /// RelayChanged after leaving the lock. Start with port 0 finds a free port by briefly binding
    /// a TcpListener, then reuses that number.
    /// </summary>
    public class MoxaIoLogikServer : IDisposable
    {
        const string RelayPath = "/api/slot/0/io/relay";
        readonly int[] m_relays = new int[8];
        readonly long[] m_counts = new long[8];
        HttpListener m_listener;

        public int Port { get; private set; }

        public event Action<int, int> RelayChanged;

        public int GetRelay(int index)
        {
            lock (m_relays) return m_relays[index];
        }

        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (m_listener != null) m_listener.Close();
            m_listener = null;
        }

        void Serve()
        {
            var listener = m_listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // A client that has gone (a light disconnecting), or the server stopping meanwhile, must not end the process.
                try
                {
                    string body = Handle(context.Request);
                    context.Response.StatusCode = body == null ? 404 : 200;
                    byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is HttpListenerException) { }
            }
        }

        string Handle(HttpListenerRequest request)
        {
            if (request.Url.AbsolutePath.TrimEnd('/') != RelayPath) return null;
            if (request.HttpMethod == "PUT")
            {
                string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                try
                {
                    foreach (JToken relay in JObject.Parse(text)["io"]["relay"])
                    {
                        SetRelay((int)relay["relayIndex"], (int)relay["relayStatus"]);
                    }
                }
                catch (Exception ex)
                {
                    return new JObject(new JProperty("error", new JObject(
                        new JProperty("message", "Invalid request: " + ex.Message), new JProperty("code", 400)))).ToString();
                }
                return "{}";
            }
            lock (m_relays)
            {
                var relays = new JArray(Enumerable.Range(0, m_relays.Length).Select(i => new JObject(
                    new JProperty("relayIndex", i), new JProperty("relayMode", 0), new JProperty("relayStatus", m_relays[i]),
                    new JProperty("relayTotalCount", m_counts[i]), new JProperty("relayCurrentCount", m_counts[i]),
                    new JProperty("relayCurrentCountReset", 0))));
                return new JObject(new JProperty("slot", 0), new JProperty("io", new JObject(new JProperty("relay", relays)))).ToString();
            }
        }

        void SetRelay(int index, int status)
        {
            if (index < 0 || index >= m_relays.Length) throw new ArgumentOutOfRangeException("relayIndex", index.ToString());
            lock (m_relays)
            {
                if (m_relays[index] == status) return;
                m_relays[index] = status;
                m_counts[index]++;
            }
            var handler = RelayChanged;
            if (handler != null) handler(index, status);
        }

        static void Main(string[] args)
        {
            using (var server = new MoxaIoLogikServer())
            {
                server.RelayChanged += (i, s) => Console.WriteLine("{0:HH:mm:ss} relay {1} {2}", DateTime.Now, i, s > 0 ? "ON" : "OFF");
                server.Start(args.Length > 0 ? int.Parse(args[0]) : 8082);
                Console.WriteLine("Moxa ioLogik stand-in on 127.0.0.1:{0}; Ctrl+C stops it.", server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
