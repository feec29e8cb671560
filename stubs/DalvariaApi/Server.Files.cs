// Stands in for the maker's server's file links: a file received by actions/upload_file for a weighbridge ticket
// ("linkTo": "WeighBridge", "linkID": "<site>-<ticket number>") is added to that ticket's "images" list
// (DocName, Comment, DownloadLink). The link is kept as "files/<linkID>/<name>" in the data folder and handed out
// as an http URL of a loopback file server this process starts on a free port, which serves the data folders'
// files/ over plain HTTP GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DalvariaApi
{
    internal partial class Server
    {
        private void AddTicketImage(JObject body, string fileName)
        {
            string linkId = (string)body["linkID"] ?? string.Empty;
            int dash = linkId.IndexOf('-');
            if (!string.Equals((string)body["linkTo"], "WeighBridge", StringComparison.OrdinalIgnoreCase) || dash < 0) return;
            lock (Lock)
            {
                List<JObject> rows = Load("landfill/booking");
                JObject row = rows.FirstOrDefault(r => (string)r["ticket_number"] == linkId.Substring(dash + 1));
                if (row == null) return;
                var images = row["images"] as JArray ?? new JArray();
                images.Add(new JObject { ["DocName"] = fileName, ["Comment"] = (string)body["description"], ["DownloadLink"] = "files/" + linkId + "/" + fileName });
                row["images"] = images;
                Save("landfill/booking", rows);
            }
        }

        /// <summary>
        /// Turns the stored "files/..." download links of the rows' images into URLs of the file server.
        /// </summary>
        private void ResolveFileLinks(IEnumerable<JObject> rows)
        {
            foreach (JObject image in rows.Select(r => r["images"]).OfType<JArray>().SelectMany(a => a.OfType<JObject>()))
            {
                string link = (string)image["DownloadLink"];
                if (link != null && link.StartsWith("files/")) image["DownloadLink"] = FileServer.Url(_folder, link);
            }
        }

        private static class FileServer
        {
            private static readonly Dictionary<string, string> s_folders = new Dictionary<string, string>();
            private static int s_port;

            public static string Url(string folder, string relativePath)
            {
                lock (s_folders)
                {
                    if (s_port == 0)
                    {
                        var listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                        s_port = ((IPEndPoint)listener.LocalEndpoint).Port;
                        new Thread(() => Accept(listener)) { IsBackground = true }.Start();
                    }
                    string full = Path.GetFullPath(folder);
                    string token = s_folders.FirstOrDefault(f => f.Value == full).Key;
                    if (token == null) s_folders[token = Guid.NewGuid().ToString("N")] = full;
                    return string.Format("http://127.0.0.1:{0}/{1}/{2}", s_port, token, string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString)));
                }
            }

            private static void Accept(TcpListener listener)
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }

            private static void Serve(TcpClient client)
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] content = request.Length >= 2 && request[0] == "GET" ? Read(request[1]) : null;
                        string head = content == null
                            ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                            : string.Format("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", content.Length);
                        byte[] bytes = Encoding.ASCII.GetBytes(head);
                        stream.Write(bytes, 0, bytes.Length);
                        if (content != null) stream.Write(content, 0, content.Length);
                    }
                    catch (IOException) { } // the client went away
                }
            }

            /// <summary>
            /// The file "/token/files/..." names, only inside the files folder of a known data folder.
            /// </summary>
            private static byte[] Read(string path)
            {
                string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
                string folder;
                lock (s_folders)
                {
                    if (parts.Length != 2 || !s_folders.TryGetValue(parts[0], out folder)) return null;
                }
                string files = Path.Combine(folder, "files") + Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(parts[1])));
                return file.StartsWith(files) && File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
        }
    }
}
