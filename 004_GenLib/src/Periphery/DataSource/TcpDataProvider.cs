/*
 * Keeps a TCP link to a device at a fixed host and port. Connect starts an asynchronous connect on
 * a new TcpClient, and the connect callback first checks that this client is still the current
 * one. It then starts a receive loop that hands each chunk of bytes to AppendData and issues the
 * next receive. Failed connects schedule a reconnect through ReconnectAfterInterval, while receive
 * errors only mark the provider ErrorOccured. m_tcpClient is the shared state: Disconnect closes
 * and clears it, which lets late callbacks recognise their client as stale.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using GenLib.Utils;

namespace GenLib.Periphery.DataSource
{
    public class TcpDataProvider : DataProvider
    {
        static readonly string LogSource = "TcpDataProvider";
        private readonly string m_hostName;
        private readonly int m_port;
        /// <summary>
        /// Shared by every receive; only one receive is outstanding at a time because the next
        /// BeginReceive is issued after AppendData has taken the bytes, so the buffer is not
        /// overwritten while in use. Each read takes at most 1000 bytes.
        /// </summary>
        private readonly byte[] m_buffer = new byte[1000];
        /// <summary>
        /// Replaced on every Connect; callbacks compare their own client with this field to tell
        /// the current attempt from an abandoned one.
        /// </summary>
        private TcpClient m_tcpClient;
        /// <summary>
        /// Set to 1 through Interlocked while Disconnect runs, so a second concurrent Disconnect
        /// returns at once instead of closing twice.
        /// </summary>
        private int m_isClosing;

        private bool m_isConnected;
        /// <summary>
        /// Counts consecutive ping failures and is reset on success.
        /// </summary>
        private int m_pingFailedCount;
        
        private const int m_maxPingFailedCount = 1;

        /// <summary>
        /// Sets reconnect and heartbeat defaults; nothing connects until Connect is called.
        /// </summary>
        public TcpDataProvider(string hostName ,int port )
        {
            Name = string.Format("TCP Connection: {0}:{1}", hostName, port);
            m_hostName = hostName;
            m_port = port;
            AutoReconnect = true;
            HeartBeatCheckEnabled = true;
            AutoReconnectInterval = 1;
            AutoReconnectMaxAttempt = 0;
        }
        /// <summary>
        /// HostName
        /// </summary>
        public string HostName
        {
            get { return m_hostName; }
        }
        /// <summary>
        /// Port
        /// </summary>
        public int Port
        {
            get { return m_port; }
        }
        public override  void Connect()
        {
            // Only starts from Disconnected or ErrorOccured; a call while Connecting or Connected
            // is ignored, so repeated calls do not open parallel links.
            if(Status!= PeripheryDeviceStatus.Disconnected &&Status!= PeripheryDeviceStatus.ErrorOccured )
                return;
            Status = PeripheryDeviceStatus.Connecting;
            // A fresh client per attempt; assigning it here makes any earlier attempt that is
            // still pending stale.
            if (m_tcpClient != null)
            {
                EventHelper.RemoveAllEventHandlers(m_tcpClient);
                m_tcpClient.Close();
            }
            m_tcpClient=new TcpClient();
            try
            {              
                Logger.Info(LogSource, string.Format("Connecting to {0} ...", m_hostName));
              
                m_tcpClient.BeginConnect(m_hostName, m_port, OnConnectCallback,m_tcpClient);
            }
            catch(Exception ex)
            {
                // Failures thrown synchronously by BeginConnect are handled like a failed connect:
                // report, mark Disconnected, schedule a reconnect.
                RaiseError(ex);
                Status = PeripheryDeviceStatus.Disconnected;
                ReconnectAfterInterval();
            }
        }
        /// <summary>
        /// Runs when the connect completes. EndConnect rethrows a failed connect as
        /// SocketException, and a client closed by Disconnect in the meantime surfaces as
        /// ObjectDisposedException; both go to the common error path at the end. If Client is null,
        /// the callback does nothing.
        /// </summary>
        private void OnConnectCallback(IAsyncResult ar)
        {
            Exception ex = null;
            try
            {
                var tcpClient=ar.AsyncState as TcpClient;
                if(tcpClient!=null&&tcpClient.Client!=null)
                {
                    tcpClient.ReceiveBufferSize = BufferSize;
                    tcpClient.EndConnect(ar);
                    
                    // Example: two quick Connect calls create client A and then client B; when A's
                    // callback arrives, m_tcpClient is B, so A is closed and dropped while B's
                    // callback proceeds.
                    if (tcpClient != m_tcpClient)
                    {
                        // abandoned,
                        // happens when multiple connections call IP at the same time.
                        ReportMessage("Got an connection but too late!");
                        EventHelper.RemoveAllEventHandlers(tcpClient);
                        tcpClient.Close();
                        return;
                    }
                    Logger.Info(LogSource, string.Format("Connected to {0} .", m_hostName));
                    m_isConnected = true;
                    Status = PeripheryDeviceStatus.Connected;
                    // Heartbeat checking starts only once the link is up; Disconnect switches it
                    // off again.
                    TriggerHeartbeatCheck(true);
                   
                    Logger.Info(LogSource, string.Format("Start receiving data from {0} .", m_hostName));
                    SocketError error;
                    // The SocketError out value is not inspected; errors of later receives arrive
                    // through EndReceive in OnReceivedData.
                    tcpClient.Client.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, out error, OnReceivedData, tcpClient);
                }
            }
            catch(ObjectDisposedException oex)
            {
                ex = oex;
            }
            catch(SocketException sex)
            {
                ex = sex;
            }
            catch(NullReferenceException nex)
            {
                ex = nex;   
            }
            
            // A stale attempt's failure (its client was replaced or closed) leaves the current
            // link alone.
            if(ex!=null && object.ReferenceEquals(ar.AsyncState, m_tcpClient))
            {
                // Waits one second before reporting and scheduling the reconnect, so every failed
                // attempt adds that second to the reconnect interval.
                Thread.Sleep(1000);
                RaiseError(ex);
                Status = PeripheryDeviceStatus.Disconnected;
                ReconnectAfterInterval();
            }         

        }
        /// <summary>
        /// Continues the receive loop: each completion forwards the bytes and then re-arms the next
        /// receive on the same client.
        /// </summary>
        private void OnReceivedData(IAsyncResult ar)
        {
            Exception ex = null;
            try
            {
                var tcpClient = ar.AsyncState as TcpClient;
                if (tcpClient.Client != null)
                {
                    var n = tcpClient.Client.EndReceive(ar);
                    Logger.Debug(LogSource,string.Format("OnReceivedData, n={0}",n));
                    // A zero-byte read means the remote side closed the connection; the loop stops
                    // and no further receive is issued.
                    if (n == 0)
                    {
                        Status = PeripheryDeviceStatus.Disconnected;
                        return;
                    }
                    AppendData(m_buffer,n);
                    tcpClient.Client.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, OnReceivedData, tcpClient);
                }
            }
            catch(ObjectDisposedException oex)
            {
                ex = oex;
            }
            catch(SocketException sex)
            {
                ex = sex;
            }
            catch(NullReferenceException nex)
            {
                ex = nex;   
            }
            if (ex != null && object.ReferenceEquals(ar.AsyncState, m_tcpClient))
            {
                RaiseError(ex);
                // Receive failures set ErrorOccured rather than Disconnected; Connect accepts both
                // states, so a later Connect can start over.
                Status = PeripheryDeviceStatus.ErrorOccured;
                
            }         
        }       
        public override void Disconnect()
        {           
            Logger.Info(LogSource, string.Format("Disconnecting from {0} ...", m_hostName));
            // Heartbeat is stopped before the status check so it is switched off even when the
            // link is already Disconnected.
            TriggerHeartbeatCheck(false);
            if (Status == PeripheryDeviceStatus.Disconnected)
                return;
            if (Interlocked.CompareExchange(ref m_isClosing, 1, 0) == 1)
                return;
            Status = PeripheryDeviceStatus.Disconnecting;
            if (m_tcpClient != null)
            {
                // Handlers are removed before closing so events from the closing client do not
                // reach subscribers; clearing the field makes any pending connect callback treat
                // its client as stale.
                EventHelper.RemoveAllEventHandlers(m_tcpClient);
                m_tcpClient.Close();
                m_tcpClient = null;
            }
            // A plain write ends the guarded section opened by the CompareExchange.
            m_isClosing = 0;
            Status = PeripheryDeviceStatus.Disconnected;
            Logger.Info(LogSource, string.Format("Disconnected from {0}", m_hostName));
        }
        private void DisposePingHelper()
        {
           
        }
        protected override  void Dispose(bool explicitly)
        {
            if(explicitly)
            {
                // Cleared before Disconnect so the disposed provider no longer has auto reconnect
                // enabled.
                AutoReconnect = false;
                Disconnect();
                DisposePingHelper();
            }
            base.Dispose(explicitly);
        }
        private void OnPingSuccedded(object sender,EventArgs e)
        {
            m_isConnected = true;
            m_pingFailedCount = 0;
            var msg = string.Format("Ping: {0}. Succedded.", m_hostName);
            Logger.Debug(LogSource,msg);
            ReportMessage(msg);
        }
        private void OnPingFailed(object sender, EventArgs e)
        {
           
            m_pingFailedCount++;
            // Example with the limit of 1: the first failure makes the count 1, which meets the
            // limit, so the count goes back to 0 and m_isConnected turns false; the else branch is
            // reached only with a limit above 1.
            if(m_pingFailedCount >= m_maxPingFailedCount)
            {

                m_pingFailedCount = 0;
                m_isConnected = false;                
                var msg = string.Format("Ping: {0}. failed. Will reconnect.", m_hostName);
                Logger.Debug(LogSource, msg);
                ReportMessage(msg);
                
            }
            else
            {
                var msg = string.Format("Ping: {0}, failed {1} times.", m_hostName, m_pingFailedCount);
                Logger.Debug(LogSource, msg);
                ReportMessage(msg);
            }
        }

        public override bool IsStillConnected()
        {
            // TcpClient.Connected reflects the socket as of its last send or receive, so a link
            // that dropped silently can still read as connected until an operation fails.
            if (m_tcpClient == null || !m_tcpClient.Connected)
                return false;       
            return true;
            
        }
        /// <summary>
        /// Tries up to five echo requests with a 500 ms timeout each and returns true on the first
        /// success. A failed reply or an exception from Send is logged and the next attempt
        /// follows, so the worst case waits about 2.5 seconds before returning false.
        /// </summary>
        private static bool ReaderIsAvailable(string address)
        {
            Logger.Debug(LogSource, "Pinging \"{0}\"..", address);

            var ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();

            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            string data = "12345";
            byte[] buffer = System.Text.Encoding.Default.GetBytes(data);
            for (var i = 0; i < 5; ++i)
            {
                try
                {
                    // Wait 500ms for a reply.
                    System.Net.NetworkInformation.PingReply reply = ping.Send(address, 500, buffer, options);

                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        Logger.Debug(LogSource, "Ping succeeded.");
                        return true;
                    }
                    else
                    {
                        Logger.Error(LogSource, string.Format("Ping failed: {0}", reply.Status.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(LogSource, string.Format("Ping failed: {0}", ex.Message));
                }
            }
            return false;
        }
        /// <summary>
        /// Sends synchronously on the socket and returns whatever base.Send returns. Empty data or
        /// a missing or disconnected client yields null without sending. Exceptions from the socket
        /// send are not caught here.
        /// </summary>
        public override string Send(byte[] data)
        {
            if (data != null && data.Length > 0 && m_tcpClient!=null && m_tcpClient.Connected)
            {
                m_tcpClient.Client.Send(data);
                return base.Send(data);
            }
            return null;

        }   
        
      
    }
}
