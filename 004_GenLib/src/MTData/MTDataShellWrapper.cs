/*
 * Holds one process-wide connection to an MTData box through ShellAPI and reports its state as
 * PeripheryDeviceStatus changes raised on the main thread. Connect either reuses the current
 * ShellAPI when the address is unchanged or replaces it, and both paths send a serial pass-through
 * command to the box over a separate TCP port. Every ShellAPI event re-arms a one-shot 10-second
 * watchdog; if it fires, status drops to Connecting, and the next event lifts it back to
 * Connected. Dispose tears down the ShellAPI either directly or by waking the thread blocked in
 * DoConnect, depending on m_createdFromUIThread.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using MTData.Transport.PC.Shell.API;

namespace GenLib.MTData {
    public class MTDataShellWrapper : IDisposable {
        static readonly string LogSource = "MTDataShellWrapper";
        /// <summary>
        /// Created eagerly, and the private constructor makes Instance the only way to reach it.
        /// </summary>
        static MTDataShellWrapper _instance = new MTDataShellWrapper();
        /// <summary>
        /// TCP port on the box that accepts the serial configuration command, separate from the
        /// ShellAPI connection.
        /// </summary>
        static readonly int _configPort = 5505;

        private MTDataShellWrapper() {
            // Default pass-through bitrate that ConfigSerialPort sends unless it is changed before
            // connecting.
            SerialPortBaudRate = 9600;
        }

        public static MTDataShellWrapper Instance {
            get { return _instance; }
        }

        ShellAPI m_shellApi;
        public ShellAPI ShellApi {
            get { return m_shellApi; }
        }

        string m_ipAddr;
        public string IpAddress {
            get { return m_ipAddr; }
        }

        public int SerialPortBaudRate { get; set; }

        #region Connect

        public void Connect() {
            // Reuses the last address. On first use that is null, and DoConnect then falls back to
            // its built-in address.
            Connect(m_ipAddr);
        }

        public void Connect(string ip) {
            Utils.Log.Add(string.Format("Connecting to \"{0}\"", ip), LogSource);
            // Same address with a live ShellAPI: no new object is created.
            if (m_shellApi != null && m_ipAddr == ip) {
                Utils.Log.Add(string.Format("Already connected."), LogSource);
                // Disconnected or ErrorOccured fires two events, Connecting then Connected, so
                // listeners see a full reconnection sequence.
                if (m_status == Periphery.PeripheryDeviceStatus.Disconnected || m_status == Periphery.PeripheryDeviceStatus.ErrorOccured) {
                    SetStatus(Periphery.PeripheryDeviceStatus.Connecting);
                    SetStatus(Periphery.PeripheryDeviceStatus.Connected);
                }
                else if (m_status == Periphery.PeripheryDeviceStatus.Connected) {
                    // Passing a message forces the event although the status does not change,
                    // because SetStatus suppresses events only when the message is empty.
                    SetStatus(Periphery.PeripheryDeviceStatus.Connected, "Already connected.");
                }
                // The pass-through command is re-sent on every Connect, including when the
                // ShellAPI is reused.
                ConfigSerialPort();
            }
            else {
                // A different address replaces the old ShellAPI, and its handlers are cleared
                // before it is disposed.
                if (m_shellApi != null) {
                    Utils.EventHelper.RemoveAllEventHandlers(m_shellApi);
                    m_shellApi.Dispose();
                    m_shellApi = null;
                }
                SetStatus(Periphery.PeripheryDeviceStatus.Connecting);
                m_ipAddr = ip;
                // Set true on this path, so DoConnect runs synchronously on the caller and does
                // not block waiting for dispose.
                m_createdFromUIThread = true;
                DoConnect(null);
            }
        }

        void DoConnect(object state) {
            string errmsg = null;
            try {
                IPAddress ip;
                // An address that does not parse, including null, falls back to a fixed built-in
                // address.
                if (!IPAddress.TryParse(m_ipAddr, out ip)) {
                    ip = new IPAddress(new byte[] { 10, 1, 2, 1 });
                }
                m_shellApi = new ShellAPI(ip);
                m_shellApi.GPSValueChanged += new ShellAPI.GPSValueChangedHandler(m_shellApi_GPSValueChanged);
                m_shellApi.InputStatusChanged += new ShellAPI.InputStatusChangedHandler(m_shellApi_InputStatusChanged);
                m_shellApi.SerialIOComB1Error += new ShellAPI.SerialIOErrorHandler(m_shellApi_SerialIOComB1Error);
                m_shellApi.SerialDataComB1Received += new ShellAPI.SerialDataReceivedHandler(m_shellApi_SerialDataComB1Received);
                // The stored address is replaced by the parsed form, and ConfigSerialPort and the
                // logs then use it.
                m_ipAddr = ip.ToString();
                Utils.Log.Add(string.Format("Connected to \"{0}\"", m_ipAddr), LogSource);
                ConfigSerialPort();
            }
            catch (Exception ex) {
                errmsg = ex.Message;
                Utils.Log.Add(string.Format("Failed to connect \"{0}\": {1}", m_ipAddr, errmsg), LogSource);
            }

            // Any exception during setup becomes ErrorOccured carrying the exception message, even
            // if m_shellApi was already assigned.
            if (!string.IsNullOrEmpty(errmsg)) {
                SetStatus(Periphery.PeripheryDeviceStatus.ErrorOccured, errmsg);
            }
            else {
                SetStatus(Periphery.PeripheryDeviceStatus.Connected);
                ResetWatchDog();
                // Reached only when not started through Connect: the thread blocks here until
                // Dispose sets m_shouldDispose, then tears down on this thread.
                if(!m_createdFromUIThread) {
                    m_shouldDispose = new ManualResetEvent(false);
                    m_shouldDispose.WaitOne();
                    DoDispose();
                }
            }
        }

        void ConfigSerialPort() {
            // This configures MTData box to "pass-through" mode at given bitrate.
            string cmd = string.Format("{0} raw -echo\r", SerialPortBaudRate);
            try {
                using (TcpClient client = new TcpClient()) {
                    Utils.Log.Add(string.Format("Connecting to {0}, port {1}", m_ipAddr, _configPort), LogSource);                    
                    // A refused or unreachable port throws and lands in the catch, leaving the
                    // status unchanged.
                    client.Connect(m_ipAddr, _configPort);
                    if (client.Connected) {
                        Utils.Log.Add(string.Format("Sending command \"{0}\" to {1}, port {2}", cmd, m_ipAddr, _configPort), LogSource);
                        string msg;
                        using (NetworkStream stream = client.GetStream()) {
                            byte[] data = Encoding.ASCII.GetBytes(cmd);
                            stream.Write(data, 0, data.Length);
                        }
                        msg = string.Format("Sent command \"{0}\" to {1}, port {2}", cmd, m_ipAddr, _configPort);
                        Utils.Log.Add(msg, LogSource);
                        // Raises Connected with this message even if the status is already
                        // Connected.
                        SetStatus(Periphery.PeripheryDeviceStatus.Connected, msg);
                    }
                    client.Close();
                }
            }
            catch (Exception ex) {
                // Errors are only logged, so a failed configuration neither changes the status nor
                // stops Connect.
                Utils.Log.Add(string.Format("Error when SetRawMode: {0}", ex.Message), LogSource);
            }
        }

        void DoDispose() {
            Utils.Log.Add("Disposing ShellAPI object.", LogSource);
            // Stopped before the ShellAPI is released; a late callback then finds m_shellApi null
            // and changes nothing.
            StopWatchDog();
            if(m_shellApi != null) {
                Utils.EventHelper.RemoveAllEventHandlers(m_shellApi);
                m_shellApi.Dispose();
                m_shellApi = null;
            }
            SetStatus(Periphery.PeripheryDeviceStatus.Disconnected);
        }

        void m_shellApi_SerialDataComB1Received(object sender, byte[] data) {
            // Every event from the box, even a serial error, counts as proof of life and re-arms
            // the watchdog.
            ResetWatchDog();
        }

        void m_shellApi_SerialIOComB1Error(object sender, Exception ex) {
            Utils.Log.Add(string.Format("Got SerialIOComB1Error: {0}", ex.Message), LogSource);
            ResetWatchDog();
        }

        void m_shellApi_InputStatusChanged(object sender, bool input1, bool input2, bool input3, bool input4) {
            Utils.Logger.Debug(LogSource, "m_shellApi_InputStatusChanged: {0}, {1}, {2}, {3}, ", input1, input2, input3, input4);
            ResetWatchDog();
        }

        void m_shellApi_GPSValueChanged(object sender, global::MTData.Sys.GPS.GPRMCPosition position) {
            ResetWatchDog();
        }
        #endregion

        #region Disconnect

        public void Disconnect() {
            SetStatus(Periphery.PeripheryDeviceStatus.Disconnected);
        }
        #endregion Disconnect

        #region Status
        public string Address {
            get { return m_ipAddr; }
        }

        Periphery.PeripheryDeviceStatus m_status = Periphery.PeripheryDeviceStatus.Disconnected;
        public Periphery.PeripheryDeviceStatus Status {
            get { return m_status; }
        }

        void SetStatus(Periphery.PeripheryDeviceStatus status) {
            SetStatus(status, null);
        }

        void SetStatus(Periphery.PeripheryDeviceStatus status, string msg) {
            // msg is null means no message; msg is "" means clear message
            if (string.IsNullOrEmpty(msg) && m_status == status) {
                return; // no need to raise the event
            }
            Periphery.PeripheryDeviceStatus oldStatus = m_status;
            m_status = status;
            Utils.Log.Add(string.Format("Changing status from \"{0}\" to \"{1}\", message: \"{2}\"", oldStatus, status, msg), LogSource);
            Utils.CrashReporter.TrackEvent(string.Format("MTDataShellWrapper status is now {0}", status));
            Periphery.StatusChangedEventArgs args = new Periphery.StatusChangedEventArgs(oldStatus, m_status, msg);
            // Listeners are invoked through ThreadMarshaller rather than on the calling thread,
            // which may be a timer or worker thread.
            Utils.ThreadMarshaller.InvokeOnMainThread<Periphery.StatusChangedEventArgs>(StatusChanged, this, args);
        }

        public event EventHandler<Periphery.StatusChangedEventArgs> StatusChanged;
        #endregion Status

        #region Watchdog

        /// <summary>
        /// Milliseconds, so 10 seconds.
        /// </summary>
        int m_watchDogCheckInterval = 10000;
        Timer m_watchDogTimer;
        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses.
        /// </summary>
        void CheckConnectionCallback(object state) {
            StopWatchDog();
            // With no ShellAPI present, the callback only stops the timer.
            if (m_shellApi != null) {
                // try to reconnect:
                SetStatus(Periphery.PeripheryDeviceStatus.Connecting, "Lost connection to MTData box");
            }
        }

        /// <summary>
        /// Re-arms the one-shot timer for 10 s from now. A ShellAPI event after an error or a lost
        /// connection also moves the status back to Connected.
        /// </summary>
        void ResetWatchDog() {
            if(m_watchDogTimer == null) {
                // Created on the first event and reused afterwards.
                m_watchDogTimer = new Timer(CheckConnectionCallback);
            }
            // A due time with an infinite period fires once, and each call pushes the deadline
            // another 10 s ahead.
            m_watchDogTimer.Change(m_watchDogCheckInterval, Timeout.Infinite);
            // clear ErrorOccured or Connecting status
            if ((m_status == Periphery.PeripheryDeviceStatus.ErrorOccured || m_status == Periphery.PeripheryDeviceStatus.Connecting) && m_shellApi != null) {
                SetStatus(Periphery.PeripheryDeviceStatus.Connected, "MTData box is back online.");
            }
        }

        void StopWatchDog() {
            if (m_watchDogTimer != null) {
                // Disabled rather than disposed, so ResetWatchDog can re-arm the same timer.
                m_watchDogTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        #endregion

        #region IDisposable members

        public void Dispose() {
            Utils.Logger.Info(LogSource, "Disposing...");
            // Called before any teardown, so the Disconnected change raised by DoDispose comes
            // after whatever this detaches.
            Utils.EventHelper.RemoveAllEventHandlers(this);
            if (m_createdFromUIThread) {
                DoDispose();
            }
            else {
                // m_shouldDispose exists only if DoConnect reached its blocking branch; otherwise
                // this path tears nothing down.
                if (m_shouldDispose != null) {
                    m_shouldDispose.Set();
                    m_thread.Join(1000);
                }
            }
            Utils.Logger.Info(LogSource, "Disposed.");
        }

        Thread m_thread;
        ManualResetEvent m_shouldDispose = null;
        /// <summary>
        /// Chooses the Dispose path: true means DoDispose runs directly on the thread calling
        /// Dispose.
        /// </summary>
        bool m_createdFromUIThread = false;
        #endregion IDisposable members

    } // end of class MTDataShellWrapper
} // end of namespace GenLib.MTData
