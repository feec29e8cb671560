/*
 * Stand-in for a network (IP) camera: serves an MJPEG stream (multipart/x-mixed-replace of JPEG
 * frames) of generated pictures, each showing a frame counter and the time, on a loopback port.
 *
 * Usage: mono MjpegCamera.exe [--picture file] [port] [user password]
 *   --picture file send this picture (e.g. a photo of a number plate) as every frame instead
 *   port           loopback TCP port to listen on (default 8081; 0 picks a free one)
 *   user password  require these basic credentials (default: no credentials)
 * The stream is http://127.0.0.1:<port>/ (any path). Ctrl+C stops it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MjpegCamera
{
    public class MjpegCameraServer
    {
        private readonly string m_authorization;
        private volatile TcpListener m_listener;
        private long m_frameCount;
        private byte[] m_picture;
        private static readonly object s_drawLock = new object();

        public MjpegCameraServer(int port, string user, string password)
        {
            Port = port;
            if (user != null)
                m_authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public int Port { get; private set; }
        public int FramesPerSecond { get; set; } = 10;
        public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        /// <summary>A picture file (any format GDI+ reads) sent as every frame instead of the generated ones.</summary>
        public string PictureFile
        {
            set
            {
                using (var img = Image.FromFile(value))
                using (var ms = new MemoryStream())
                {
                    img.Save(ms, ImageFormat.Jpeg);
                    m_picture = ms.ToArray();
                }
            }
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            m_listener = listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
        }

        /// <summary>Closes the port and every open stream.</summary>
        public void Stop()
        {
            var listener = m_listener;
            m_listener = null;
            listener.Stop();
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(listener, client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        private void Serve(TcpListener listener, TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line, authorization = null;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                            authorization = line.Substring(14).Trim();

                    if (m_authorization != null && authorization != m_authorization)
                    {
                        Write(stream, "HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"MjpegCamera\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        return;
                    }
                    Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
                    while (m_listener == listener)
                    {
                        byte[] jpeg = m_picture ?? DrawFrame(Interlocked.Increment(ref m_frameCount));
                        Write(stream, string.Format("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {0}\r\n\r\n", jpeg.Length));
                        stream.Write(jpeg, 0, jpeg.Length);
                        Write(stream, "\r\n");
                        Thread.Sleep(1000 / FramesPerSecond);
                    }
                }
                catch (IOException) { } // the viewer went away
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A dark 320x240 picture with the counter and the time in its lower half. One at a time:
        /// libgdiplus text drawing is not safe from several threads at once.
        /// </summary>
        private static byte[] DrawFrame(long number)
        {
            lock (s_drawLock)
            using (var bmp = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 16))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(20, 40, 80));
                g.DrawString(string.Format("Frame {0}", number), font, Brushes.Yellow, 20, 140);
                g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), font, Brushes.Yellow, 20, 180);
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8081;
            string picture = null;
            if (args.Length >= 2 && args[0] == "--picture")
            {
                picture = args[1];
                args = args.Skip(2).ToArray();
            }
            if ((args.Length != 0 && args.Length != 1 && args.Length != 3) || (args.Length > 0 && !int.TryParse(args[0], out port)))
            {
                Console.Error.WriteLine("Usage: mono MjpegCamera.exe [--picture file] [port] [user password]");
                return 1;
            }
            var server = new MjpegCameraServer(port, args.Length == 3 ? args[1] : null, args.Length == 3 ? args[2] : null);
            if (picture != null) server.PictureFile = picture;
            server.Start();
            Console.WriteLine("Serving an MJPEG stream at {0}{1}. Ctrl+C stops it.", server.Url, args.Length == 3 ? " (basic credentials required)" : "");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
