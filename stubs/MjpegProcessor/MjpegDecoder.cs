/*
 * Stand-in for the MjpegProcessor library (MJPEG decoder for network cameras), which no package
 * registry serves: reads a multipart/x-mixed-replace stream of JPEG frames over HTTP, with optional
 * basic credentials, and raises FrameReady (a new Bitmap per frame) and Error on the
 * SynchronizationContext current when the decoder was created.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace MjpegProcessor
{
    public class MjpegDecoder
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current;
        private volatile bool m_stopped;
        private HttpWebRequest m_request;
        private byte[] m_latest;
        private int m_framePending;

        public event EventHandler<FrameReadyEventArgs> FrameReady;
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>The newest frame, decoded afresh for each caller; null before the first frame.</summary>
        public Bitmap Bitmap
        {
            get
            {
                byte[] jpeg = m_latest;
                return jpeg == null ? null : new Bitmap(new MemoryStream(jpeg));
            }
        }

        public void ParseStream(Uri uri)
        {
            ParseStream(uri, null, null);
        }

        public void ParseStream(Uri uri, string username, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = request.ReadWriteTimeout = 10000;
            // Each stream holds its connection for good, so the default of two per host would starve a third camera.
            request.ServicePoint.ConnectionLimit = int.MaxValue;
            if (!string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(password))
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            m_request = request;
            new Thread(() => Read(request)) { IsBackground = true, Name = "MjpegDecoder" }.Start();
        }

        public void StopStream()
        {
            m_stopped = true;
            m_request?.Abort();
        }

        private void Read(HttpWebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    byte[] buf = new byte[1 << 16];
                    int len = 0, soi = -1;
                    while (!m_stopped)
                    {
                        if (len == buf.Length)
                            Array.Resize(ref buf, buf.Length * 2);
                        int n = stream.Read(buf, len, buf.Length - len);
                        if (n <= 0)
                            throw new IOException("The camera closed the stream.");
                        int from = Math.Max(0, len - 1);
                        len += n;
                        // A frame runs from the JPEG start marker FF D8 to the end marker FF D9.
                        for (int i = from; i + 1 < len; i++)
                        {
                            if (buf[i] != 0xFF)
                                continue;
                            if (soi < 0 && buf[i + 1] == 0xD8)
                                soi = i;
                            else if (soi >= 0 && buf[i + 1] == 0xD9)
                            {
                                byte[] frame = new byte[i + 2 - soi];
                                Buffer.BlockCopy(buf, soi, frame, 0, frame.Length);
                                OnFrame(frame);
                                len -= i + 2;
                                Buffer.BlockCopy(buf, i + 2, buf, 0, len);
                                i = -1;
                                soi = -1;
                            }
                        }
                        // Outside a frame only the last byte is kept: it may be the FF of a start marker.
                        if (soi < 0 && len > 1)
                        {
                            buf[0] = buf[len - 1];
                            len = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_stopped)
                    return;
                var response = (ex as WebException)?.Response as HttpWebResponse;
                int code = response != null ? (int)response.StatusCode : -1;
                Post(() => Error?.Invoke(this, new ErrorEventArgs { ErrorCode = code, Message = ex.Message }));
            }
        }

        /// <summary>Only the newest frame waits for the context, so a busy UI thread skips frames instead of queueing them.</summary>
        private void OnFrame(byte[] jpeg)
        {
            m_latest = jpeg;
            if (Interlocked.Exchange(ref m_framePending, 1) == 1)
                return;
            Post(() =>
            {
                Interlocked.Exchange(ref m_framePending, 0);
                if (!m_stopped)
                    FrameReady?.Invoke(this, new FrameReadyEventArgs { Bitmap = Bitmap });
            });
        }

        private void Post(Action action)
        {
            if (m_context != null)
                m_context.Post(_ => action(), null);
            else
                action();
        }
    }

    public class FrameReadyEventArgs : EventArgs
    {
        public Bitmap Bitmap;
    }

    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int ErrorCode { get; set; }
    }
}
