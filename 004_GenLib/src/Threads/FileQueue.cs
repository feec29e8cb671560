/*
 * Files waiting to be uploaded to the image server. AddFile queues a file with its MIME type, id,
 * a callback and the form fields to send with it (a second AddFile with the same id replaces the
 * first). Upload sends the queued files in order, each as a multipart/form-data POST of its fields
 * and the file (form field "file"); a file leaves the queue and its callback gets the id once the
 * server answers 200 with a body that does not start with "ERROR". The first failure ends the
 * pass and the file stays queued for the next one. AbortUpload cancels the request in progress.
 * Only the Dalvaria server destination is sent; with another destination the files stay queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GenLib.Configuration;
using GenLib.Utils;

namespace GenLib.Threads
{
    public class FileQueue
    {
        const string LogSource = "FileQueue";

        public delegate void UploadFinishedDelegate(string id);

        class QueuedFile
        {
            public string Path;
            public string MimeType;
            public string Id;
            public UploadFinishedDelegate Finished;
            public Hashtable Fields;
        }

        readonly List<QueuedFile> m_files = new List<QueuedFile>();
        volatile HttpWebRequest m_current;

        public ImageUploadDestination Destination { get; set; }

        public bool HasFiles
        {
            get { lock (m_files) return m_files.Count > 0; }
        }

        public void AddFile(string path, string mimeType, string id, UploadFinishedDelegate finished, Hashtable fields)
        {
            lock (m_files)
            {
                m_files.RemoveAll(f => f.Id == id);
                m_files.Add(new QueuedFile { Path = path, MimeType = mimeType, Id = id, Finished = finished, Fields = fields ?? new Hashtable() });
            }
        }

        public void Upload(string url, int timeoutSec)
        {
            if (Destination != ImageUploadDestination.DalvariaServer)
            {
                Log.Add("Upload destination " + Destination + " is not served; files stay queued.", LogSource);
                return;
            }

            while (true)
            {
                QueuedFile file;
                lock (m_files)
                {
                    if (m_files.Count == 0)
                        return;
                    file = m_files[0];
                }
                if (!Send(file, url, timeoutSec))
                    return;
                lock (m_files)
                    m_files.Remove(file);
                if (file.Finished != null)
                    file.Finished(file.Id);
            }
        }

        public void AbortUpload()
        {
            HttpWebRequest request = m_current;
            if (request != null)
                request.Abort();
        }

        bool Send(QueuedFile file, string url, int timeoutSec)
        {
            try
            {
                string boundary = "----" + Guid.NewGuid().ToString("N");
                var body = new MemoryStream();
                var writer = new StreamWriter(body, new UTF8Encoding(false));
                foreach (DictionaryEntry field in file.Fields)
                    writer.Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                writer.Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(file.Path) +
                    "\"\r\nContent-Type: " + file.MimeType + "\r\n\r\n");
                writer.Flush();
                byte[] content = File.ReadAllBytes(file.Path);
                body.Write(content, 0, content.Length);
                writer.Write("\r\n--" + boundary + "--\r\n");
                writer.Flush();

                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Timeout = timeoutSec * 1000;
                request.ContentLength = body.Length;
                m_current = request;
                using (Stream stream = request.GetRequestStream())
                    body.WriteTo(stream);
                using (var reply = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(reply.GetResponseStream()))
                {
                    string text = reader.ReadToEnd();
                    if (reply.StatusCode == HttpStatusCode.OK && !text.StartsWith("ERROR"))
                        return true;
                    Log.Add("Upload of " + file.Path + " refused: " + text, LogSource);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Add("Upload of " + file.Path + " failed: " + ex.Message, LogSource);
                return false;
            }
            finally
            {
                m_current = null;
            }
        }
    }
}
