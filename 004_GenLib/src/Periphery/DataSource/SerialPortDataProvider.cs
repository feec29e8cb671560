/*
 * Wraps one serial port as a data provider. The constructor builds a SafeSerialPort from a
 * SerialPortSettings and wires its data, pin and error events. Connect opens the port and starts
 * the heartbeat. Received bytes go to AppendData, and CD, DSR and CTS changes go to
 * OnInputStatusChanged. IsStillConnected checks presence by trying to open the same port a second
 * time. Disconnect detaches the port's handlers, raises BeforePortClosing and PortClosed around
 * the close, and drops the port; the next Connect rebuilds it through InitSerialPort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using GenLib.Utils;

namespace GenLib.Periphery.DataSource
{
    public class SerialPortDataProvider : DataProvider
    {
        private static string LogSource = "SerialPortDevice";
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        private SerialPort m_serialPort;
        
        /// <summary>
        /// Set through Interlocked while Disconnect runs, so a concurrent second Disconnect returns
        /// without closing the port again.
        /// </summary>
        private int m_isClosing;

        /// <summary>
        /// Defaults to 8 data bits; both shorter constructors end in the SerialPortSettings
        /// constructor.
        /// </summary>
        public SerialPortDataProvider(string portName, int baudRate) : this(portName, baudRate,
            8)
        {
        }

        public SerialPortDataProvider(string portName, int baudRate, int dataBits) : this(new SerialPortSettings(
            portName,
            baudRate,
            dataBits))
        {
        }

        private SerialPortSettings m_portSettings = new SerialPortSettings();
        private string m_data = string.Empty;

        /// <summary>
        /// Builds the port at once, so its events are wired before Connect. The settings object is
        /// kept by reference, and later changes to it take effect only when a new port is built
        /// after a Disconnect.
        /// </summary>
        public SerialPortDataProvider(SerialPortSettings settings)
        {
            LineSeparator = "\n\r";
            m_portSettings = settings;
            InitSerialPort();
            Name =$"{settings.PortName}:{settings.BaudRate}";
        }

        public SerialPortSettings PortSettings => m_portSettings;

        public string PortName => m_portSettings.PortName;

        public int BaudRate => m_portSettings.BaudRate;

        /// <summary>
        /// Creates and wires the port only when none exists. Called from Connect after a
        /// Disconnect, it rebuilds the port from the current settings; otherwise the existing port
        /// is left alone. A failing SerialPortFixer.Execute is logged and does not stop the setup.
        /// </summary>
        private void InitSerialPort()
        {
            try
            {
                Log.Add($"Calling SerialPortFixer.Execute(\"{m_portSettings.PortName}\")...", LogSource);
                SerialPortFixer.Execute(m_portSettings.PortName);
            }
            catch (Exception ex)
            {
                Log.Add($"Error SerialPortFixer.Execute(\"{m_portSettings.PortName}\"): {ex.Message}", LogSource);
            }

            if (m_serialPort == null)
            {
                m_serialPort = new SafeSerialPort();
                m_serialPort.PortName = m_portSettings.PortName;
                m_serialPort.BaudRate = m_portSettings.BaudRate;
                m_serialPort.DataBits = m_portSettings.DataBits;
                m_serialPort.StopBits = m_portSettings.StopBits;
                m_serialPort.Parity = m_portSettings.Parity;
                m_serialPort.ErrorReceived += m_serialPort_ErrorReceived;
                m_serialPort.DataReceived += m_serialPort_DataReceived;
                m_serialPort.PinChanged += m_serialPort_PinChanged;
            }
        }

        /// <summary>
        /// Each event reports one changed line. The current level of that line is read back from
        /// the port and added as number 1, 6 or 8 (CD, DSR, CTS) to the high or the low list.
        /// Example: DSR dropping gives an empty high list and a low list of [6]. Other event types
        /// send two empty lists.
        /// </summary>
        private void m_serialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            try
            {
                var pinLow = new List<int>();
                var pinHigh = new List<int>();

                _ = string.Empty;
                
                if (e.EventType==SerialPinChange.CDChanged)
                {
                    if (m_serialPort.CDHolding)
                        pinHigh.Add(1);
                    else
                        pinLow.Add(1);                    
                }

                if (e.EventType == SerialPinChange.DsrChanged)
                {
                    if (m_serialPort.DsrHolding)
                        pinHigh.Add(6);
                    else
                        pinLow.Add(6);
                }

                if (e.EventType == SerialPinChange.CtsChanged)
                {                   
                    if (m_serialPort.CtsHolding)
                        pinHigh.Add(8);
                    else
                        pinLow.Add(8);                    
                }

                OnInputStatusChanged(pinHigh, pinLow);
            }
            catch (Exception ex)
            {
                Log.Add($"ERROR in PinStatusChanged(\"{m_serialPort.PortName}\"): \"{ex.Message}\"", LogSource);
            }
        }

        internal SerialPort SerialPort
        {
            get => m_serialPort;
            set => m_serialPort = value;
        }

        public override void Connect()
        {
            // Runs before the status check because Disconnect sets the port to null; without it
            // Open would have no port to use.
            InitSerialPort();
            if (Status != PeripheryDeviceStatus.Disconnected && Status != PeripheryDeviceStatus.ErrorOccured)
                return;
            Status = PeripheryDeviceStatus.Connecting;
            // Heartbeat stays off while opening and is turned back on only after a successful
            // open.
            TriggerHeartbeatCheck(false);
            
            try
            {

                Log.Add(
                    $"Opening port:\"{this.m_serialPort.PortName}\", baud:{this.m_serialPort.BaudRate}, DataBits:{this.m_serialPort.DataBits}, Parity:{this.m_serialPort.Parity}, StopBits:{this.m_serialPort.StopBits}.",
                    LogSource);
                OpenPort();
                // Covers an Open that returns without the port being open; this is handled like a
                // thrown failure: the error is raised and a reconnect is scheduled.
                if (!m_serialPort.IsOpen)
                {
                    var ex = new ApplicationException(string.Format("Failed to open port \"{0}\", unknown reason.",
                        this.m_serialPort.PortName));
                    RaiseError(ex);
                    ReconnectAfterInterval();
                    return;
                }
            }
            catch (Exception ex)
            {
                var unhandledException =
                    new ApplicationException(
                        string.Format("Could Not Open Com Port \"{0}\":{1}", this.m_serialPort.PortName,
                            this.m_serialPort.BaudRate)
                        , ex);
                RaiseError(unhandledException);
                ReconnectAfterInterval();
                return;
            }
            
            Log.Add("Opened successfully.", LogSource);
            // A successful open resets the failed-attempt count before Connected is set and
            // PortOpened is raised.
            AutoReconnectFailedCount = 0;
            Status = PeripheryDeviceStatus.Connected;
            // Mono raises no DataReceived or PinChanged: a thread reads and polls instead.
            if (IsMono)
                new Thread(MonoReadLoop) { IsBackground = true, Name = "Serial " + PortName }.Start(m_serialPort);
            OnPortOpened();           

            TriggerHeartbeatCheck(true);



        }

        /// <summary>
        /// Returns true only when the port is open and a second open of the same name is refused
        /// with an access-denied error, which shows the device still exists and is held by this
        /// provider. A missing port gives false, and so does a probe that opens or any other error,
        /// because stillHere stays false.
        /// </summary>
        public override bool IsStillConnected()
        {
            if (m_serialPort == null)
                return false;
            if (!m_serialPort.IsOpen)
            {
                Log.Add($"{PortName} is NOT open.", LogSource);
                return false;
            }
            var stillHere = false;
            try
            {
                if (Config.Vars.Debug)
                    Logger.Debug(LogSource, $"Calling SerialPortFixer.Execute(\"{m_portSettings.PortName}\") for probe..");
                SerialPortFixer.Execute(m_portSettings.PortName);
            }
            catch (Exception ex)
            {
                if (Config.Vars.Debug)
                    Logger.Debug(LogSource, $"Error SerialPortFixer.Execute(\"{m_portSettings.PortName}\") for probe: {ex.Message}");
            }
            // port opened does not means that reader is still here
            // to test if reader is still here,
            // we close and reopen it. 
            var probe = new SafeSerialPort(PortName, BaudRate);
            try
            {
                probe.Open();                

            }
            catch (Exception ex)
            {
                // Both checks match the exception's message text, so they rely on the wording of
                // the system's messages.
                if (ex is IOException && ex.Message.Contains("does not exist"))
                {
                    Log.Add($"Port \"{PortName}\" disappeared.", LogSource);
                    stillHere = false;
                }
                if (ex is UnauthorizedAccessException && ex.Message.Contains("denied"))
                {
                    stillHere = true;
                }
            }
            // The probe is closed the same way as the main port, with the wait capped at half a
            // second.
            SafeClosePort(probe);
            probe = null;
            return stillHere;
        }

        protected virtual void OnPortOpened()
        {
            PortOpened?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler PortOpened;
        public override void Disconnect()
        {
            // The reconnect timer and heartbeat are stopped first so neither reopens nor probes
            // the port during the close; this happens even when the status is already
            // Disconnected.
            StopAutoConnTimer();
            TriggerHeartbeatCheck(false);
            if (Status == PeripheryDeviceStatus.Disconnected)
                return;
            if (Interlocked.CompareExchange(ref m_isClosing, 1, 0) == 1)
                return;
            // A port that is not open is left in place. Only an open port is detached, closed,
            // disposed and cleared. Its handlers are removed before BeforePortClosing, so no data,
            // pin or error event arrives during the close.
            if (m_serialPort != null && m_serialPort.IsOpen)
            {
                Status = PeripheryDeviceStatus.Disconnecting;
                EventHelper.RemoveAllEventHandlers(m_serialPort);
                OnPortClosing();

                Log.Add(string.Format("Closing port {0}...", m_serialPort.PortName), LogSource);

                SafeClosePort(m_serialPort);

                OnPortClosed();
                try
                {
                    // Runs after SafeClosePort, which may still be closing the same port on its
                    // own thread. Errors are logged, and the field is cleared in every case.
                    m_serialPort.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Add(string.Format("Error occured when disposing serial port: {0}", ex.Message), LogSource);
                }
                finally
                {
                    m_serialPort = null;
                }
            }
            m_isClosing = 0;
            Status = PeripheryDeviceStatus.Disconnected;            
        }
        // Lagacy serial port cannot be closed gracefully some times.
        // Sometimes takes 10+ seconds to close, this really a buied bug.
        // About second close() after a successfull close() taks 11 seconds to close!!!
        // The solution:
        // Close it in another thread and disregard its final state.
        private void SafeClosePort(SerialPort port)
        {
            // Finalization of the port and its stream is suppressed, so their finalizers do not
            // run on a port handed to the closing thread.
            if (port != null)
            {
                GC.SuppressFinalize(port);
                if (port.IsOpen && port.BaseStream != null)
                {
                    GC.SuppressFinalize(port.BaseStream);
                }      
            }
            // Join(500) returns after at most 500 ms whether or not the close has finished. A
            // close that hangs keeps running on its own thread, and its outcome is only logged.
            var threadClosePort =new Thread(this.DoClosePort);
            threadClosePort.Start(port);            
            threadClosePort.Join(500);
        }

        


        /// <summary>
        /// Runs on the closing thread. A port that is already closed is skipped, and any close
        /// error is logged instead of thrown.
        /// </summary>
        private void DoClosePort(object param)
        {
            var port = param as SerialPort;
            if (port == null||!port.IsOpen)
                return;
            try
            {
                port.Close();
                port.Dispose();
                Log.Add($"Port \"{port.PortName}\" closed.", LogSource);
            }
            catch (Exception ex)
            {
                Log.Add(string.Format("Error when closing serial port: {0}", ex.Message), LogSource);
            }

        }
        protected virtual void OnPortClosing()
        {
            BeforePortClosing?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler BeforePortClosing;
        protected virtual void OnPortClosed()
        {
            PortClosed?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler PortClosed;
        /// <summary>
        /// Every serial error becomes an ApplicationException carrying the error type and goes to
        /// RaiseError. The port stays open.
        /// </summary>
        private void m_serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

            var msg = string.Format("Serial Port error type:{0}", e.EventType);
            RaiseError(new ApplicationException(msg));

        }

        private int m_lineMaxLength = 1000;
        private bool m_isTextFormat = true;

        public int LineMaxLength
        {
            get { return m_lineMaxLength; }
            set
            {
                // Values of 10 or less throw, so 11 is the smallest accepted length.
                if(value <= 10)
                    throw new ArgumentOutOfRangeException("LineMaxLength must greater than 10.");
                m_lineMaxLength = value;
            }
        }

        public bool IsTextFormat
        {
            get { return m_isTextFormat; }
            protected set { m_isTextFormat = value; }
        }


        /// <summary>
        /// Reads whatever is buffered when the event fires into a new array and passes the count
        /// actually read to AppendData. A failed read drops the chunk and clears m_data.
        /// </summary>
        private void m_serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            if (m_serialPort.BytesToRead <= 0)
                return;            
            var buffer = new byte[m_serialPort.BytesToRead];
            var count = 0;
            try
            {               
                count = m_serialPort.Read(buffer, 0, buffer.Length);
            }
            catch(Exception)
            {
                m_data = string.Empty;
                return;
            }
            AppendData(buffer, count);          
        }
        /// <summary>
        /// Mono 6.8's Open sets DTR and RTS and fails on a line without modem signals, such as a
        /// pty, on current kernels (ENOTTY). Then the port's stream is built the way Mono's Open
        /// builds it, through Mono's own native calls, without setting those signals.
        /// </summary>
        private void OpenPort()
        {
            try
            {
                m_serialPort.Open();
            }
            catch (IOException) when (IsMono)
            {
                const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
                var type = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
                int fd = (int)type.GetMethod("open_serial", Any).Invoke(null, new object[] { m_serialPort.PortName });
                var stream = FormatterServices.GetUninitializedObject(type);
                type.GetField("fd", Any).SetValue(stream, fd);
                if (fd == -1 || !(bool)type.GetMethod("set_attributes", Any).Invoke(null, new object[] { fd, m_serialPort.BaudRate,
                    m_serialPort.Parity, m_serialPort.DataBits, m_serialPort.StopBits, m_serialPort.Handshake }))
                    throw;
                type.GetField("read_timeout", Any).SetValue(stream, m_serialPort.ReadTimeout);
                type.GetField("write_timeout", Any).SetValue(stream, m_serialPort.WriteTimeout);
                typeof(SerialPort).GetField("stream", Any).SetValue(m_serialPort, stream);
                typeof(SerialPort).GetField("is_open", Any).SetValue(m_serialPort, true);
            }
        }

        /// <summary>
        /// Under Mono: reads the port's stream (waiting at most 100 ms) and between reads polls CD,
        /// DSR and CTS, reporting changed pins as numbers 1, 6 and 8 like m_serialPort_PinChanged
        /// (the first poll only takes the levels). A port without these lines, such as a pty,
        /// stops the polling. Ends when the port is closed or replaced; a read that fails on the
        /// open, connected port is a lost device: it is closed, marked ErrorOccured, and a
        /// reconnect is scheduled.
        /// </summary>
        private void MonoReadLoop(object param)
        {
            var port = (SerialPort)param;
            var buffer = new byte[BufferSize];
            int pins = -1;
            bool pollPins = true;
            port.ReadTimeout = 100;
            while (port == m_serialPort && port.IsOpen)
            {
                try
                {
                    // A read that times out throws; one that returns nothing means the device hung up.
                    int count = port.BaseStream.Read(buffer, 0, buffer.Length);
                    if (count == 0) throw new EndOfStreamException("The device hung up.");
                    AppendData(buffer, count);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception ex)
                {
                    if (port != m_serialPort || Status != PeripheryDeviceStatus.Connected) return;
                    RaiseError(new ApplicationException(string.Format("Lost port \"{0}\": {1}", PortName, ex.Message), ex));
                    Disconnect();
                    Status = PeripheryDeviceStatus.ErrorOccured;
                    ReconnectAfterInterval();
                    return;
                }
                if (!pollPins) continue;
                try
                {
                    int now = (port.CDHolding ? 1 : 0) | (port.DsrHolding ? 2 : 0) | (port.CtsHolding ? 4 : 0);
                    if (pins >= 0 && now != pins)
                    {
                        var pinHigh = new List<int>();
                        var pinLow = new List<int>();
                        int[] numbers = { 1, 6, 8 };
                        for (int bit = 0; bit < 3; bit++)
                            if (((now ^ pins) >> bit & 1) == 1) ((now >> bit & 1) == 1 ? pinHigh : pinLow).Add(numbers[bit]);
                        OnInputStatusChanged(pinHigh, pinLow);
                    }
                    pins = now;
                }
                catch (Exception)
                {
                    pollPins = false;
                }
            }
        }

        /// <summary>
        /// base.Send runs first for every call, even with empty data. The method returns null on
        /// success or for empty data. Otherwise it returns an error message: a fixed text when no
        /// port exists, or the exception message from Write.
        /// </summary>
        public override string Send(byte[] data)
        {
            base.Send(data);
            if (data == null || data.Length == 0)
                return null;
            if (m_serialPort == null)
                return "Serial port is not opened";
            try
            {
                m_serialPort.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
            
            return null;

        }   
        
        /// <summary>
        /// Deconstructor.
        /// </summary>
        ~SerialPortDataProvider()
        {            
            // Runs only if Dispose(true) never ran, because that call suppresses finalization.
            // With explicitly false, only the event handlers are removed and the port is not
            // touched.
            Log.Add(string.Format("~SerialPortDevice(): port: {0}", PortName), LogSource);
            Dispose(false);
        }
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="explicitly"></param>
        protected override void Dispose(bool explicitly)
        {
            Log.Add($"Disposing serial port \"{PortName}\" (explicitly={explicitly})...", LogSource);
            // Handlers on this provider are removed on both paths. Explicit disposal then
            // disconnects, which closes an open port, and clears the field even when Disconnect
            // left a closed port in place.
            GenLib.Utils.EventHelper.RemoveAllEventHandlers(this);
            if (explicitly)
            {
                // Free other state (managed objects).
                GC.SuppressFinalize(this);
                if (m_serialPort != null)
                {
                    this.Disconnect();
                    m_serialPort = null;
                }               
            }
            base.Dispose(explicitly);
        }
    }
}
