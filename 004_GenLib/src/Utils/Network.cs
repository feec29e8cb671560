/*
 * Sends the server queue: SendRequests posts the query text (already URL-encoded name=value pairs
 * joined by '&') as a form body to the URL and loads the reply into the given document. It returns
 * true only when the server answered within the timeout with XML whose root is <q>; on any other
 * outcome it logs why and returns false, and the document holds whatever XML could be read.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace GenLib.Utils
{
    public static class Network
    {
        const string LogSource = "Network";

        public static bool SendRequests(string url, string query, double timeoutSec, ref XmlDocument response)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = (int)(timeoutSec * 1000);
                request.ReadWriteTimeout = request.Timeout;
                byte[] body = Encoding.UTF8.GetBytes(query ?? "");
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);

                string text;
                using (var reply = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
                    text = reader.ReadToEnd();

                if (response == null)
                    response = new XmlDocument();
                response.LoadXml(text);
                if (response.DocumentElement == null || response.DocumentElement.Name != "q")
                {
                    Logger.Warn(LogSource, "Reply from " + url + " is not a queue reply: " + text);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, "Sending to " + url + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
