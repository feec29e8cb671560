/*
 * Stand-in for Alien Technology's nsAlienRFID2 .NET client library (not served by any registry):
 * the members AlienRfidReader and AlienRfidReaderMonitor call. clsReader speaks the reader's text
 * protocol over TCP (InitOnNetwork) or a serial device (InitOnCom): commands end with CR LF, every
 * reply ends with a NUL. A network reader first asks "Username>" and "Password>". Replies to
 * Send(command, false) are raised as MessageReceived; a lost link raises Disconnected. The
 * simulated reader the library talks to is SimulatedReader.cs in this project.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace nsAlienRFID2
{
    public enum ComInterface { Serial, Network }

    public class CBaseReader
    {
        public delegate void MessageReceivedEventHandler(string data);
        public delegate void DisconnectedEventHandler(string data);
    }

    public interface IReaderInfo
    {
        string ReaderName { get; }
        string IPAddress { get; }
        int CommandPort { get; }
    }

    public class ReaderInfo : IReaderInfo
    {
        public string ReaderName { get; set; }
        public string IPAddress { get; set; }
        public int CommandPort { get; set; }
    }

    /// <summary>
    /// One tag line of a "get taglist" reply: "Tag:&lt;id&gt;, ..., Ant:&lt;n&gt;, RSSI:&lt;dBm&gt;".
    /// </summary>
    public class TagInfo
    {
        public string TagID;
        public int Antenna;
        public double RSSI;
    }

    public static class AlienUtils
    {
        /// <summary>
        /// Null when the line is not a tag line.
        /// </summary>
        public static TagInfo ParseTagData(string line)
        {
            if (line == null || !line.StartsWith("Tag:", StringComparison.OrdinalIgnoreCase)) return null;
            var tag = new TagInfo();
            foreach (string part in line.Split(','))
            {
                int colon = part.IndexOf(':');
                if (colon < 0) continue;
                string key = part.Substring(0, colon).Trim(), value = part.Substring(colon + 1).Trim();
                if (key.Equals("Tag", StringComparison.OrdinalIgnoreCase)) tag.TagID = value;
                else if (key.Equals("Ant", StringComparison.OrdinalIgnoreCase)) int.TryParse(value, out tag.Antenna);
                else if (key.Equals("RSSI", StringComparison.OrdinalIgnoreCase))
                    double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out tag.RSSI);
            }
            return string.IsNullOrEmpty(tag.TagID) ? null : tag;
        }
    }

    public class clsReader : IDisposable
    {
        public event CBaseReader.MessageReceivedEventHandler MessageReceived;
        public event CBaseReader.DisconnectedEventHandler Disconnected;

        ComInterface m_interface = ComInterface.Serial;
        string m_address;
        int m_port;
        TcpClient m_client;
        Stream m_stream;
        Thread m_thread;
        volatile bool m_closing;
        readonly object m_replyLock = new object();
        string m_syncReply;
        bool m_waitingSync;

        public string SerialPort { get; set; }
        public string SerialBaudRate { get; set; }
        public ReaderInfo ReaderSettings { get; set; }
        public bool IsConnected { get; private set; }

        public void InitOnCom()
        {
            m_interface = ComInterface.Serial;
        }

        public void InitOnNetwork(string address, int port)
        {
            m_interface = ComInterface.Network;
            m_address = address;
            m_port = port;
        }

        /// <summary>
        /// Opens the link and returns a message saying how it went; IsConnected tells the result.
        /// </summary>
        public string Connect()
        {
            Disconnect();
            m_closing = false;
            try
            {
                if (m_interface == ComInterface.Network)
                {
                    m_client = new TcpClient();
                    m_client.Connect(m_address, m_port);
                    m_stream = m_client.GetStream();
                }
                else
                {
                    // A serial device (or pty) as a file: no modem lines are needed.
                    m_stream = new FileStream(SerialPort, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                }
            }
            catch (Exception ex)
            {
                Close();
                return "Connection failed: " + ex.Message;
            }
            IsConnected = true;
            m_thread = new Thread(ReadLoop) { IsBackground = true, Name = "Alien reader" };
            // A network reader greets with "Username>": that reply is waited for, not raised.
            lock (m_replyLock)
            {
                m_waitingSync = m_interface == ComInterface.Network;
                m_syncReply = null;
                m_thread.Start();
                if (m_waitingSync) Monitor.Wait(m_replyLock, 3000);
                m_waitingSync = false;
            }
            return string.Format("Connected to {0}", m_interface == ComInterface.Network ? m_address + ":" + m_port : SerialPort);
        }

        public bool Login(string user, string password)
        {
            if (!IsConnected) return false;
            WaitReply(user);
            string reply = WaitReply(password);
            return reply != null && !reply.StartsWith("Error", StringComparison.OrdinalIgnoreCase);
        }

        public string AutoMode
        {
            set { WaitReply("set AutoMode = " + value); }
        }

        public string ReaderName
        {
            get
            {
                string reply = WaitReply("get ReaderName") ?? "";
                int eq = reply.IndexOf('=');
                return eq < 0 ? reply.Trim() : reply.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Sends a command; with waitForReply false its reply comes as MessageReceived.
        /// </summary>
        public string Send(string command, bool waitForReply)
        {
            if (waitForReply) return WaitReply(command);
            Write(command);
            return null;
        }

        /// <summary>
        /// Sends the command (none when null) and returns the next reply, or null after 3 s.
        /// </summary>
        string WaitReply(string command)
        {
            lock (m_replyLock)
            {
                m_waitingSync = true;
                m_syncReply = null;
                if (command != null) Write(command);
                if (m_syncReply == null) Monitor.Wait(m_replyLock, 3000);
                m_waitingSync = false;
                return m_syncReply;
            }
        }

        void Write(string command)
        {
            var stream = m_stream;
            if (stream == null) throw new InvalidOperationException("Not connected to the reader.");
            byte[] data = Encoding.ASCII.GetBytes(command + "\r\n");
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        void ReadLoop()
        {
            var stream = m_stream;
            var reply = new StringBuilder();
            var buffer = new byte[1024];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        if (buffer[i] != 0) { reply.Append((char)buffer[i]); continue; }
                        Deliver(reply.ToString().Trim('\r', '\n'));
                        reply.Clear();
                    }
                }
            }
            catch (Exception) { }
            if (m_closing || stream != m_stream) return;
            Close();
            Disconnected?.Invoke("Connection to the reader lost.");
        }

        void Deliver(string reply)
        {
            lock (m_replyLock)
            {
                if (m_waitingSync && m_syncReply == null)
                {
                    m_syncReply = reply;
                    Monitor.PulseAll(m_replyLock);
                    return;
                }
            }
            MessageReceived?.Invoke(reply);
        }

        void Close()
        {
            IsConnected = false;
            try { m_stream?.Dispose(); } catch (Exception) { }
            try { m_client?.Close(); } catch (Exception) { }
            m_stream = null;
            m_client = null;
        }

        public void Disconnect()
        {
            m_closing = true;
            Close();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Reader discovery. The code never starts it (its only caller is a private method nothing
    /// calls), so it watches nothing and raises no events.
    /// </summary>
    public class clsReaderMonitor
    {
        public delegate void ReaderAddedEventHandler(IReaderInfo data);
        public delegate void ReaderRenewedEventHandler(IReaderInfo data);
        public delegate void ReaderRemovedEventHandler(IReaderInfo data);

        public event ReaderAddedEventHandler ReaderAdded;
        public event ReaderRenewedEventHandler ReaderRenewed;
        public event ReaderRemovedEventHandler ReaderRemoved;

        public bool ComPortsMonitoring { get; set; }
        public bool NetworkMonitoring { get; set; }
    }
}
