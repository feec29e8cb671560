/*
 * Stand-in for the maker's RMS queue server (a WebSpeed program, .../WEB/qmgr.p) and its image server
 * (.../WEB/imgr.p), which the route terminal (RMSLib through GenLib's tQueue, FileQueue and FileManager)
 * talks to. A loopback HTTP server; its depot (drivers, trucks, registered devices, routes with their tips,
 * sections and stops, code tables with checklists) is fixture/depot.xml beside the program.
 *   POST qmgr.p  form "s=<session key>" (or "MdtNo=<device>") then per request n "qn=<process>_<queue id>",
 *                "qn_syn=Y" for a synchronous one and "pn_<name>=<value>"; "o=F" wants no outs but "ready". The answer is
 *                <q><ack>ids</ack><out id pr al ...>...</out>...</q>.
 *     login      device not registered: err 999; unknown driver or wrong PIN: 001; unknown truck: 004; no route
 *                for the driver: 009. An old queue (QSize > 0 while the device's last session is open): a
 *                "qupload" reply only. A file "qmove" in the work folder: a "qmove" reply (once). Several routes
 *                and none chosen (RteNo): login ok with a route reply holding the routelist. Otherwise
 *                clock, codes (NewCRC), login ok (s, GPSSec, TrsMin, LOFMin, NotEmp), route (RteNo, ShfNo, JobNo,
 *                tip, sections) and stops (Set, Confirm, stoplist).
 *     any other  acked and recorded; "endq" is answered with "ready" and ends the session's queue, "logoff"
 *                ends the session, "ack" (id) stops an out being sent again.
 *     Each queue post of a session also carries the outs not yet acked: a file dropped into the work folder's
 *     inbox/ (one <out pr="job|rjob|msgtruck" ...> element: dispatched jobs, a job removal, an office message)
 *     is taken on the next post, given an id and moved to inbox/sent/.
 *   POST imgr.p  multipart form (AppCode, process, Mdt, UniqueKey, DocType, DocName, JobNo, mode, file): the
 *                file is kept in images/ under DocName; answers "OK" (or "ERROR:..." without a file).
 *   GET  imgr.p  [?UniqueKey=]: that image (else the latest) as application/octet-stream, or text/html
 *                "ERROR:...".
 * Every request (process and parameters) is kept in Requests and appended to requests.log in the work folder.
 * Usage: mono RmsQueueServer.exe [port [work folder]]   (port 0 or none picks a free one; the work folder
 * defaults to a new temporary one). It prints the queue and image URLs and serves until Ctrl+C or a signal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace RmsQueueServer
{
    public class RmsRequest
    {
        public DateTime Time;
        public string Process;
        public string QueueId;
        public string Session;
        public Dictionary<string, string> Params = new Dictionary<string, string>();

        public string this[string name]
        {
            get { string v; return Params.TryGetValue(name, out v) ? v : null; }
        }

        public override string ToString()
        {
            return string.Format("{0:HH:mm:ss.fff} {1} {2} {3}", Time, Process, QueueId,
                string.Join("&", Params.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value))));
        }
    }

    public class QueueServer : IDisposable
    {
        public const string QueuePath = "/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/qmgr.p";
        public const string ImagePath = "/scripts/cgiip.exe/WService=wsRMS/MDT/WEB/imgr.p";

        class Out
        {
            public string Id;
            public XmlElement Element;
        }

        class Session
        {
            public string Key, Device, Driver, Truck;
            public bool Open = true;
            public readonly List<Out> Pending = new List<Out>();
        }

        readonly object m_lock = new object();
        readonly XmlDocument m_depot = new XmlDocument();
        readonly List<RmsRequest> m_requests = new List<RmsRequest>();
        readonly List<Session> m_sessions = new List<Session>();
        HttpListener m_listener;
        int m_outCount;

        public int Port { get; private set; }
        public string WorkFolder { get; private set; }
        public string QueueUrl { get { return "http://127.0.0.1:" + Port + QueuePath; } }
        public string ImageUrl { get { return "http://127.0.0.1:" + Port + ImagePath; } }
        public string Inbox { get { return Path.Combine(WorkFolder, "inbox"); } }

        public QueueServer(int port = 0, string workFolder = null)
        {
            m_depot.Load(Path.Combine(Path.GetDirectoryName(typeof(QueueServer).Assembly.Location), "fixture", "depot.xml"));
            WorkFolder = workFolder ?? Path.Combine(Path.GetTempPath(), "rms-queue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Inbox, "sent"));
            Directory.CreateDirectory(Path.Combine(WorkFolder, "images"));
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

        /// <summary>
        /// The requests received so far, oldest first.
        /// </summary>
        public List<RmsRequest> Requests
        {
            get { lock (m_lock) return m_requests.ToList(); }
        }

        public List<RmsRequest> Find(string process)
        {
            return Requests.Where(r => r.Process == process).ToList();
        }

        /// <summary>
        /// Puts an out element into the inbox, as a person dropping a file would.
        /// </summary>
        public void Drop(string name, string outXml)
        {
            string temp = Path.Combine(WorkFolder, name + ".tmp");
            File.WriteAllText(temp, outXml);
            File.Move(temp, Path.Combine(Inbox, name + ".xml"));
        }

        public void Dispose()
        {
            var listener = m_listener;
            m_listener = null;
            if (listener != null) listener.Close();
        }

        void Serve()
        {
            var listener = m_listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.EndsWith("imgr.p"))
                {
                    if (context.Request.HttpMethod == "GET") Download(context);
                    else Reply(context, "text/html", Encoding.UTF8.GetBytes(Upload(context.Request)));
                }
                else if (path.EndsWith("qmgr.p"))
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    var form = HttpUtility.ParseQueryString(body);
                    form.Add(context.Request.QueryString);
                    Reply(context, "text/xml", Encoding.UTF8.GetBytes(Queue(form)));
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }

        static void Reply(HttpListenerContext context, string type, byte[] data)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        void Record(RmsRequest request)
        {
            lock (m_lock)
            {
                m_requests.Add(request);
                File.AppendAllText(Path.Combine(WorkFolder, "requests.log"), request + "\n");
            }
        }

        #region queue
        string Queue(NameValueCollection form)
        {
            var reply = new XmlDocument();
            XmlElement q = reply.CreateElement("q");
            reply.AppendChild(q);
            var acks = new List<string>();
            string key = form["s"] ?? "";
            lock (m_lock)
            {
                Session session = m_sessions.FirstOrDefault(s => s.Key == key && key != "");
                for (int n = 1; n < 1000; n++)
                {
                    string item = form["q" + n];
                    if (item == null) continue;
                    int split = item.IndexOf('_');
                    var request = new RmsRequest
                    {
                        Time = DateTime.Now,
                        Process = split < 0 ? item : item.Substring(0, split),
                        QueueId = split < 0 ? "" : item.Substring(split + 1),
                        Session = key != "" ? key : form["MdtNo"]
                    };
                    string prefix = "p" + n + "_";
                    foreach (string name in form.AllKeys.Where(k => k != null && k.StartsWith(prefix)))
                        request.Params[name.Substring(prefix.Length)] = form[name];
                    Record(request);
                    if (request.Process == "login")
                        Login(request, q);
                    else
                    {
                        acks.Add(request.QueueId);
                        Handle(request, session, q);
                    }
                }
                if (session != null)
                {
                    TakeInbox(session);
                    foreach (Out o in session.Pending.ToList())
                    {
                        if (form["o"] == "F" && o.Element.GetAttribute("pr") != "ready") continue;
                        q.AppendChild(reply.ImportNode(o.Element, true));
                        if (o.Element.GetAttribute("al") == "2") session.Pending.Remove(o);
                    }
                }
            }
            if (acks.Count > 0)
            {
                XmlElement ack = reply.CreateElement("ack");
                ack.InnerText = string.Join(",", acks);
                q.PrependChild(ack);
            }
            return reply.OuterXml;
        }

        void Handle(RmsRequest request, Session session, XmlElement q)
        {
            switch (request.Process)
            {
                case "ack":
                    foreach (Session s in m_sessions)
                        s.Pending.RemoveAll(o => o.Id == request["id"]);
                    break;
                case "endq":
                    if (session != null)
                    {
                        session.Open = false;
                        session.Pending.Add(NewOut("ready", "2"));
                    }
                    break;
                case "logoff":
                    if (session != null) session.Open = false;
                    break;
            }
        }

        Out NewOut(string process, string ackLevel)
        {
            var doc = new XmlDocument();
            XmlElement e = doc.CreateElement("out");
            doc.AppendChild(e);
            return Stamp(e, process, ackLevel);
        }

        Out Stamp(XmlElement e, string process, string ackLevel)
        {
            string id = "SV" + DateTime.Now.ToString("HHmmss") + (++m_outCount).ToString("0000");
            e.SetAttribute("id", id);
            if (process != null) e.SetAttribute("pr", process);
            if (!e.HasAttribute("al")) e.SetAttribute("al", ackLevel);
            return new Out { Id = id, Element = e };
        }

        void TakeInbox(Session session)
        {
            foreach (string file in Directory.GetFiles(Inbox, "*.xml").OrderBy(f => f))
            {
                var doc = new XmlDocument();
                try { doc.Load(file); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Skipped " + file + ": " + ex.Message);
                    continue;
                }
                session.Pending.Add(Stamp(doc.DocumentElement, null, "0"));
                string sent = Path.Combine(Inbox, "sent", Path.GetFileName(file));
                if (File.Exists(sent)) File.Delete(sent);
                File.Move(file, sent);
            }
        }
        #endregion

        #region login
        XmlElement Depot(string xpath)
        {
            return (XmlElement)m_depot.SelectSingleNode(xpath);
        }

        void Add(XmlElement q, Out o)
        {
            q.AppendChild(q.OwnerDocument.ImportNode(o.Element, true));
        }

        void Refuse(XmlElement q, string code)
        {
            Out o = NewOut("login", "0");
            o.Element.SetAttribute("ok", "N");
            o.Element.SetAttribute("err", code);
            Add(q, o);
        }

        static string Xp(string value)
        {
            return "'" + (value ?? "").Replace("'", "") + "'";
        }

        void Login(RmsRequest r, XmlElement q)
        {
            Out clock = NewOut("clock", "0");
            clock.Element.SetAttribute("Time", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            Add(q, clock);

            string device = r["_Mdt"];
            if (Depot("depot/device[@id=" + Xp(device) + "]") == null) { Refuse(q, "999"); return; }
            XmlElement driver = Depot("depot/driver[@id=" + Xp(r["DrvId"]) + "]");
            if (driver == null || driver.GetAttribute("pin") != r["PIN"]) { Refuse(q, "001"); return; }
            if (Depot("depot/truck[@no=" + Xp((r["VehNo"] ?? "").Trim()) + "]") == null) { Refuse(q, "004"); return; }

            Session old = m_sessions.LastOrDefault(s => s.Device == device && s.Open);
            int queued;
            if (old != null && int.TryParse(r["QSize"], out queued) && queued > 0)
            {
                Add(q, NewOut("qupload", "0"));
                return;
            }
            string moveFlag = Path.Combine(WorkFolder, "qmove");
            if (File.Exists(moveFlag))
            {
                File.Delete(moveFlag);
                Add(q, NewOut("qmove", "0"));
                return;
            }

            var routes = m_depot.SelectNodes("depot/route").Cast<XmlElement>()
                .Where(e => e.GetAttribute("drivers").Split(',').Contains(r["DrvId"])).ToList();
            if (!string.IsNullOrEmpty(r["RteNo"]))
                routes = routes.Where(e => e.GetAttribute("RteNo") == r["RteNo"] && (string.IsNullOrEmpty(r["ShfNo"]) || e.GetAttribute("ShfNo") == r["ShfNo"])).ToList();
            if (routes.Count == 0) { Refuse(q, "009"); return; }

            XmlElement settings = Depot("depot/settings");
            Out login = NewOut("login", "0");
            login.Element.SetAttribute("ok", "Y");
            foreach (XmlAttribute a in settings.Attributes) login.Element.SetAttribute(a.Name, a.Value);

            if (routes.Count > 1)
            {
                Out list = NewOut("route", "0");
                XmlElement table = list.Element.OwnerDocument.CreateElement("routelist");
                list.Element.AppendChild(table);
                foreach (XmlElement route in routes)
                {
                    XmlElement row = table.OwnerDocument.CreateElement("row");
                    table.AppendChild(row);
                    foreach (var f in new[] { new[] { "route_no", "RteNo" }, new[] { "shift_no", "ShfNo" }, new[] { "route_date", "Date" } })
                    {
                        XmlElement c = row.OwnerDocument.CreateElement(f[0]);
                        c.InnerText = route.GetAttribute(f[1]);
                        row.AppendChild(c);
                    }
                }
                Add(q, login);
                Add(q, list);
                return;
            }

            XmlElement chosen = routes[0];
            var session = new Session { Key = Guid.NewGuid().ToString("N"), Device = device, Driver = r["DrvId"], Truck = r["VehNo"] };
            m_sessions.Add(session);
            login.Element.SetAttribute("s", session.Key);

            XmlElement codes = Depot("depot/codes");
            Out codeOut = NewOut("codes", "0");
            codeOut.Element.SetAttribute("NewCRC", codes.GetAttribute("crc"));
            foreach (XmlNode table in codes.ChildNodes)
                codeOut.Element.AppendChild(codeOut.Element.OwnerDocument.ImportNode(table, true));
            Add(q, codeOut);
            Add(q, login);

            Out routeOut = NewOut("route", "0");
            foreach (string a in new[] { "RteNo", "ShfNo", "JobNo" }) routeOut.Element.SetAttribute(a, chosen.GetAttribute(a));
            foreach (XmlNode table in chosen.SelectNodes("tip|sections"))
                routeOut.Element.AppendChild(routeOut.Element.OwnerDocument.ImportNode(table, true));
            Add(q, routeOut);

            Out stops = NewOut("stops", "0");
            stops.Element.SetAttribute("Set", chosen.GetAttribute("Set"));
            stops.Element.SetAttribute("Confirm", "N");
            stops.Element.AppendChild(stops.Element.OwnerDocument.ImportNode(chosen.SelectSingleNode("stoplist"), true));
            Add(q, stops);
        }
        #endregion

        #region images
        string Upload(HttpListenerRequest http)
        {
            var fields = new Dictionary<string, string>();
            byte[] file = null;
            string type = http.ContentType ?? "";
            int b = type.IndexOf("boundary=");
            if (b >= 0)
            {
                var body = new MemoryStream();
                http.InputStream.CopyTo(body);
                byte[] data = body.ToArray();
                byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(b + 9).Trim('"'));
                int pos = IndexOf(data, boundary, 0);
                while (pos >= 0)
                {
                    int start = pos + boundary.Length + 2;
                    int next = IndexOf(data, boundary, start);
                    if (next < 0) break;
                    int headerEnd = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                    string headers = Encoding.UTF8.GetString(data, start, headerEnd - start);
                    int contentStart = headerEnd + 4, contentLength = next - 2 - contentStart;
                    string name = Between(headers, "name=\"", "\"");
                    if (headers.Contains("filename="))
                    {
                        file = new byte[contentLength];
                        Array.Copy(data, contentStart, file, 0, contentLength);
                    }
                    else if (name != null)
                        fields[name] = Encoding.UTF8.GetString(data, contentStart, contentLength);
                    pos = next;
                }
            }
            var request = new RmsRequest { Time = DateTime.Now, Process = fields.ContainsKey("process") ? fields["process"] : "image", QueueId = "", Session = fields.ContainsKey("Mdt") ? fields["Mdt"] : "" };
            foreach (var f in fields) request.Params[f.Key] = f.Value;
            Record(request);
            string docName = fields.ContainsKey("DocName") ? Path.GetFileName(fields["DocName"]) : null;
            if (file == null || string.IsNullOrEmpty(docName))
                return "ERROR:No file received";
            File.WriteAllBytes(Path.Combine(WorkFolder, "images", docName), file);
            return "OK";
        }

        void Download(HttpListenerContext context)
        {
            string key = context.Request.QueryString["UniqueKey"];
            var files = new DirectoryInfo(Path.Combine(WorkFolder, "images")).GetFiles()
                .Where(f => key == null || Path.GetFileNameWithoutExtension(f.Name) == key)
                .OrderByDescending(f => f.LastWriteTimeUtc).ToList();
            if (files.Count == 0)
                Reply(context, "text/html", Encoding.UTF8.GetBytes("ERROR:No such image"));
            else
                Reply(context, "application/octet-stream", File.ReadAllBytes(files[0].FullName));
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static string Between(string text, string start, string end)
        {
            int a = text.IndexOf(start);
            if (a < 0) return null;
            a += start.Length;
            int e = text.IndexOf(end, a);
            return e < 0 ? null : text.Substring(a, e - a);
        }
        #endregion

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new QueueServer(port, args.Length > 1 ? Path.GetFullPath(args[1]) : null))
            {
                Console.WriteLine("Queue URL (Queue_Url, Queue_SyncUrl): " + server.QueueUrl);
                Console.WriteLine("Image URL (ImageUpload_URL, ImageDownload_URL): " + server.ImageUrl);
                Console.WriteLine("Work folder: " + server.WorkFolder + " (drop outs into inbox/, requests in requests.log)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
