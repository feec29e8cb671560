/*
 * Base of the byte channels (serial port, TCP link, keyboard). Subclasses open and close the
 * channel and hand every received chunk to AppendData. In text mode the chunks are cut into lines
 * at any character of LineSeparator and each non-empty line is raised as TextReceived; in binary
 * mode the buffered bytes are raised as BinaryDataReady and the handler says through LengthParsed
 * how many it used, the rest waits for more data. Status changes, errors and input pins are
 * reported as events. A failed or lost channel is reopened after AutoReconnectInterval seconds when
 * AutoReconnect is on, and the heartbeat checks an open channel every few seconds with
 * IsStillConnected. VerboseLog logs every chunk received or sent, and also writes it to TraceFile
 * when one is named.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using GenLib.Utils;

namespace GenLib.Periphery.DataSource
{
    public abstract class DataProvider : IPeripheryDevice, IDisposable
    {
        static readonly string LogSource = "DataProvider";
        const int HeartbeatIntervalInMs = 2000;

        private PeripheryDeviceStatus m_status = PeripheryDeviceStatus.Disconnected;
        private readonly StringBuilder m_line = new StringBuilder();
        private byte[] m_binary = new byte[0];
        private readonly object m_dataLock = new object();
        private readonly Timer m_reconnectTimer;
        private readonly Timer m_heartbeatTimer;

        protected DataProvider()
        {
            m_reconnectTimer = new Timer(OnReconnectTimer);
            m_heartbeatTimer = new Timer(OnHeartbeatTimer);
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<ErrorEventArgs> ErrorOccurred;
        public event EventHandler<TextReadyEventArgs> TextReceived;
        public event EventHandler<BinaryDataReadyEventArgs> BinaryDataReady;
        public event EventHandler<InputStatusEventArgs> InputStatusChanged;

        public string Name { get; set; }

        /// <summary>
        /// Name usable in a file name, e.g. "COM3:9600" gives "COM3_9600".
        /// </summary>
        public string SafeName
        {
            get
            {
                var name = new StringBuilder(Name ?? string.Empty);
                foreach (char c in Path.GetInvalidFileNameChars()) name.Replace(c, '_');
                return name.Replace(':', '_').Replace(' ', '_').ToString();
            }
        }

        public PeripheryDeviceStatus Status
        {
            get { return m_status; }
            protected set
            {
                var old = m_status;
                if (old == value) return;
                m_status = value;
                Logger.Info(LogSource, string.Format("{0}: {1} -> {2}", Name, old, value));
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(old, value));
            }
        }

        public string LineSeparator { get; set; } = "\r\n";
        public ModeOfLineSeparation LineSeparationMode { get; set; }
        public bool StripLineSeparator { get; set; } = true;
        public bool IsBinaryFormat { get; set; }
        public bool VerboseLog { get; set; }
        public string TraceFile { get; set; }

        /// <summary>
        /// Largest line or binary block kept while waiting for more data; older bytes are dropped.
        /// </summary>
        public int BufferSize { get; set; } = 4096;

        public bool AutoReconnect { get; set; }
        public int AutoReconnectInterval { get; set; } = 5;
        /// <summary>
        /// 0 retries without limit.
        /// </summary>
        public int AutoReconnectMaxAttempt { get; set; }
        public int AutoReconnectFailedCount { get; set; }
        public bool HeartBeatCheckEnabled { get; set; }

        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool IsStillConnected();

        /// <summary>
        /// Logs what is sent; subclasses write the bytes and return null or an error message.
        /// </summary>
        public virtual string Send(byte[] data)
        {
            if (data != null) Trace("TX", data, data.Length);
            return null;
        }

        public void RaiseError(Exception ex)
        {
            Logger.Error(LogSource, string.Format("{0}: {1}", Name, ex.Message));
            ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex));
        }

        public void ReportMessage(string message)
        {
            Logger.Info(LogSource, string.Format("{0}: {1}", Name, message));
        }

        /// <summary>
        /// Takes the first count bytes of data. Exceptions from handlers are logged, so a bad frame
        /// cannot stop the reader that called.
        /// </summary>
        protected void AppendData(byte[] data, int count)
        {
            Trace("RX", data, count);
            lock (m_dataLock)
            {
                try
                {
                    if (IsBinaryFormat) AppendBinary(data, count);
                    else AppendText(data, count);
                }
                catch (Exception ex)
                {
                    Logger.Error(LogSource, string.Format("{0}: error handling received data: {1}", Name, ex));
                }
            }
        }

        private void AppendText(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                char c = (char)data[i];
                if (LineSeparator.IndexOf(c) < 0)
                {
                    if (m_line.Length >= BufferSize) m_line.Clear();
                    m_line.Append(c);
                    continue;
                }
                if (m_line.Length == 0) continue;
                if (!StripLineSeparator) m_line.Append(c);
                var text = m_line.ToString();
                m_line.Clear();
                TextReceived?.Invoke(this, new TextReadyEventArgs(text));
            }
        }

        private void AppendBinary(byte[] data, int count)
        {
            int keep = Math.Min(m_binary.Length, Math.Max(0, BufferSize - count));
            var buffer = new byte[keep + count];
            Array.Copy(m_binary, m_binary.Length - keep, buffer, 0, keep);
            Array.Copy(data, 0, buffer, keep, count);
            var e = new BinaryDataReadyEventArgs(buffer);
            BinaryDataReady?.Invoke(this, e);
            int used = Math.Max(0, Math.Min(e.LengthParsed, buffer.Length));
            m_binary = new byte[buffer.Length - used];
            Array.Copy(buffer, used, m_binary, 0, m_binary.Length);
        }

        private void Trace(string direction, byte[] data, int count)
        {
            if (!VerboseLog) return;
            var line = string.Format("{0} {1} {2}: {3}", DateTime.Now.ToString("HH:mm:ss.fff"), Name, direction,
                BitConverter.ToString(data, 0, count));
            Logger.Info(LogSource, line);
            if (string.IsNullOrEmpty(TraceFile)) return;
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TraceFile), line + System.Environment.NewLine);
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Cannot write trace file \"{0}\": {1}", TraceFile, ex.Message));
            }
        }

        /// <summary>
        /// Reports the pins that went high and low; either list may be null.
        /// </summary>
        protected void OnInputStatusChanged(List<int> pinsOn, List<int> pinsOff)
        {
            InputStatusChanged?.Invoke(this, new InputStatusEventArgs(pinsOn ?? new List<int>(), pinsOff ?? new List<int>()));
        }

        public void ReconnectAfterInterval()
        {
            ReconnectAfterInterval(AutoReconnectInterval, false);
        }

        /// <summary>
        /// Schedules one Connect after sec seconds. Without AutoReconnect (unless forced), or after
        /// AutoReconnectMaxAttempt attempts, nothing is scheduled and a channel still opening is
        /// marked ErrorOccured.
        /// </summary>
        public void ReconnectAfterInterval(int sec, bool force)
        {
            if (!force && (!AutoReconnect || AutoReconnectMaxAttempt > 0 && AutoReconnectFailedCount >= AutoReconnectMaxAttempt))
            {
                if (Status == PeripheryDeviceStatus.Connecting) Status = PeripheryDeviceStatus.ErrorOccured;
                return;
            }
            AutoReconnectFailedCount++;
            Status = PeripheryDeviceStatus.Reconnecting;
            Logger.Info(LogSource, string.Format("{0}: reconnecting in {1} s (attempt {2}).", Name, sec, AutoReconnectFailedCount));
            m_reconnectTimer.Change(Math.Max(0, sec) * 1000, Timeout.Infinite);
        }

        public void StopAutoConnTimer()
        {
            m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void OnReconnectTimer(object state)
        {
            if (Status != PeripheryDeviceStatus.Reconnecting) return;
            Status = PeripheryDeviceStatus.Disconnected;
            Connect();
        }

        /// <summary>
        /// Starts or stops the periodic check; it runs only when HeartBeatCheckEnabled is set.
        /// </summary>
        public void TriggerHeartbeatCheck(bool enable)
        {
            bool run = enable && HeartBeatCheckEnabled;
            m_heartbeatTimer.Change(run ? HeartbeatIntervalInMs : Timeout.Infinite, run ? HeartbeatIntervalInMs : Timeout.Infinite);
        }

        /// <summary>
        /// A channel that left Connected on its own (the heartbeat is stopped by Disconnect), or
        /// that IsStillConnected finds gone, is closed and reopened.
        /// </summary>
        private void OnHeartbeatTimer(object state)
        {
            var status = Status;
            if (status == PeripheryDeviceStatus.Connected && IsStillConnected()) return;
            if (status == PeripheryDeviceStatus.Connecting || status == PeripheryDeviceStatus.Disconnecting || status == PeripheryDeviceStatus.Reconnecting) return;
            TriggerHeartbeatCheck(false);
            RaiseError(new IOException(string.Format("Connection to {0} lost.", Name)));
            Disconnect();
            ReconnectAfterInterval();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool explicitly)
        {
            if (!explicitly) return;
            m_reconnectTimer.Dispose();
            m_heartbeatTimer.Dispose();
        }

        public enum ModeOfLineSeparation
        {
            /// <summary>
            /// Every character of LineSeparator ends a line.
            /// </summary>
            Characters
        }

        public class InputStatusEventArgs : EventArgs
        {
            public InputStatusEventArgs(List<int> pinsTurnedOn, List<int> pinsTurnedOff)
            {
                PinsTurnedOn = pinsTurnedOn;
                PinsTurnedOff = pinsTurnedOff;
            }

            public List<int> PinsTurnedOn { get; }
            public List<int> PinsTurnedOff { get; }
        }
    }

    public class TextReadyEventArgs : EventArgs
    {
        public TextReadyEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    /// <summary>
    /// The handler sets LengthParsed to the number of bytes it used from the start of Data.
    /// </summary>
    public class BinaryDataReadyEventArgs : EventArgs
    {
        public BinaryDataReadyEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
        public int LengthParsed { get; set; }
    }
}
