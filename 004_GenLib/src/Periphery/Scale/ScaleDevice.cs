/*
 * Base of the weight-indicator drivers. It owns a DataProvider, passes each received line to
 * ParseTextPayload or each binary block to ParseBinaryPayload of the driver, and the driver reports
 * readings through OnWeightUpdated. The latest reading (and the latest net and gross ones) is kept,
 * WeightUpdated is raised, and WeightAlertActivated / WeightAlertDeactivated are raised when a
 * reading goes above WeightAlertThresholdInKg or comes back to it or below. Status follows the
 * provider's, and OnPortOpened / OnPortClosing run when the channel becomes or stops being
 * Connected.
 */
using System;
using System.IO;
using System.Text;
using GenLib.Periphery.DataSource;
using GenLib.Utils;

namespace GenLib.Periphery.Scale
{
    /// <summary>
    /// Base for indicator drivers: a derived class overrides ParseTextPayload or
    /// ParseBinaryPayload, or both, and calls OnWeightUpdated for each reading it accepts.
    /// </summary>
    public abstract class ScaleDevice : IPeripheryDevice, IDisposable
    {
        static readonly string LogSource = "ScaleDevice";

        /// <summary>
        /// STX, ETX, CR and LF.
        /// </summary>
        protected static readonly char[] LineDelimiter = { '\x02', '\x03', '\r', '\n' };
        protected static readonly char[] SpaceDelimiter = { ' ', '\t', '\0' };

        private PeripheryDeviceStatus m_status = PeripheryDeviceStatus.Disconnected;

        /// <summary>
        /// The handlers are subscribed before a derived constructor runs, so a driver can still
        /// change the provider's LineSeparator. Provider errors are forwarded with this device as
        /// the sender.
        /// </summary>
        protected ScaleDevice(DataProvider provider, string name)
        {
            DataProvider = provider;
            Name = name;
            Id = name;
            provider.TextReceived += Provider_TextReceived;
            provider.BinaryDataReady += Provider_BinaryDataReady;
            provider.StatusChanged += Provider_StatusChanged;
            provider.ErrorOccurred += (s, e) => ErrorOccurred?.Invoke(this, e);
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event EventHandler<ErrorEventArgs> ErrorOccurred;
        public event EventHandler<WeightUpdatedEventArgs> WeightUpdated;
        public event EventHandler WeightAlertActivated;
        public event EventHandler WeightAlertDeactivated;

        public DataProvider DataProvider { get; }
        public string Id { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public ScaleType ScaleType { get; protected set; }
        public bool IsUnderbodyScale { get; protected set; }

        /// <summary>
        /// StatusChanged is raised only when the value really changes, and it carries both the old
        /// and the new status.
        /// </summary>
        public PeripheryDeviceStatus Status
        {
            get { return m_status; }
            protected set
            {
                var old = m_status;
                if (old == value) return;
                m_status = value;
                StatusChanged?.Invoke(this, new StatusChangedEventArgs(old, value));
            }
        }

        /// <summary>
        /// Kilograms, compared with AmountInKg. The default is 0, so the first positive reading
        /// raises WeightAlertActivated.
        /// </summary>
        public int WeightAlertThresholdInKg { get; set; }
        public bool WeightIsOverThreshold { get; private set; }
        /// <summary>
        /// All three start as the same TimedWeightData.Zero value. LatestNetWeight and
        /// LatestGrossWeight keep it until a reading of that kind arrives.
        /// </summary>
        public TimedWeightData LatestWeight { get; private set; } = TimedWeightData.Zero;
        public TimedWeightData LatestNetWeight { get; private set; } = TimedWeightData.Zero;
        public TimedWeightData LatestGrossWeight { get; private set; } = TimedWeightData.Zero;

        public string LineSeparator
        {
            get { return DataProvider.LineSeparator; }
            set { DataProvider.LineSeparator = value; }
        }

        public DataProvider.ModeOfLineSeparation LineSeparationMode
        {
            get { return DataProvider.LineSeparationMode; }
            set { DataProvider.LineSeparationMode = value; }
        }

        public bool StripLineSeparator
        {
            get { return DataProvider.StripLineSeparator; }
            set { DataProvider.StripLineSeparator = value; }
        }

        public virtual void Connect()
        {
            DataProvider.Connect();
        }

        public virtual void Disconnect()
        {
            DataProvider.Disconnect();
        }

        public string Send(byte[] data)
        {
            return DataProvider.Send(data);
        }

        /// <summary>
        /// Encoding.ASCII replaces any non-ASCII character with '?' before the bytes are sent.
        /// </summary>
        public string Send(string text)
        {
            return Send(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Weight text in the configured display unit, e.g. 1500 kg with tonnes shown gives "1.5 t".
        /// </summary>
        public static string GetWeightInDisplayUom(double kg)
        {
            // The kg value passes through float, so very large or very precise amounts are rounded
            // before the conversion.
            var weight = new WeightData((float)kg, UnitOfMessure.Kg).ConvertTo(Config.Vars.DisplayWeightUnit);
            return WeightData.GetStandardWeightText(weight, true);
        }

        protected void VerboseLogOutput(string message)
        {
            if (DataProvider.VerboseLog) Logger.Info(LogSource, string.Format("{0}: {1}", Name, message));
        }

        protected void VerboseLogOutput(string message, byte[] data)
        {
            // BitConverter.ToString writes hyphen-separated hex pairs, e.g. bytes 0x02 0x41 become
            // "02-41".
            if (DataProvider.VerboseLog) VerboseLogOutput(message + ": " + BitConverter.ToString(data));
        }

        /// <summary>
        /// Returning false with a reason only leads to a verbose log entry in
        /// Provider_TextReceived. Nothing is raised.
        /// </summary>
        protected virtual bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = "Text data is not expected.";
            return false;
        }

        protected virtual bool ParseBinaryPayload(BinaryDataReadyEventArgs args, out string failReason)
        {
            failReason = "Binary data is not expected.";
            return false;
        }

        protected virtual void OnPortOpened()
        {
        }

        protected virtual void OnPortClosing()
        {
        }

        /// <summary>
        /// The latest weights are stored before WeightUpdated is raised, so handlers that read
        /// LatestWeight see this reading. A reading of WeightType Unknown updates only
        /// LatestWeight. The alert compares with a strict &gt;, so a reading equal to the threshold
        /// counts as not over.
        /// </summary>
        protected virtual void OnWeightUpdated(WeightUpdatedEventArgs e)
        {
            LatestWeight = new TimedWeightData(e.Weight);
            if (e.Weight.WeightType == WeightType.Net) LatestNetWeight = LatestWeight;
            if (e.Weight.WeightType == WeightType.Gross) LatestGrossWeight = LatestWeight;
            WeightUpdated?.Invoke(this, e);

            // For example, with a threshold of 500: 520 kg raises Activated, 530 kg raises
            // nothing, 500 kg raises Deactivated. A reading of 0.6 t counts as 600 kg.
            bool over = e.Weight.AmountInKg > WeightAlertThresholdInKg;
            // An alert event fires only when the over/under state flips, not on every reading.
            if (over == WeightIsOverThreshold) return;
            WeightIsOverThreshold = over;
            (over ? WeightAlertActivated : WeightAlertDeactivated)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Payloads that are rejected are dropped. They appear in the log only when the provider's
        /// VerboseLog is set.
        /// </summary>
        private void Provider_TextReceived(object sender, TextReadyEventArgs e)
        {
            string reason;
            if (!ParseTextPayload(e.Text, out reason))
                VerboseLogOutput(string.Format("Rejected \"{0}\": {1}", e.Text, reason));
        }

        private void Provider_BinaryDataReady(object sender, BinaryDataReadyEventArgs e)
        {
            string reason;
            if (!ParseBinaryPayload(e, out reason))
                VerboseLogOutput(string.Format("Rejected {0} bytes: {1}", e.Data.Length, reason));
        }

        /// <summary>
        /// Status is updated first, so StatusChanged subscribers see the new status before
        /// OnPortOpened runs. A change between Disconnected and Connecting runs neither hook.
        /// </summary>
        private void Provider_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            Status = e.NewStatus;
            if (e.NewStatus == PeripheryDeviceStatus.Connected) OnPortOpened();
            else if (e.OldStatus == PeripheryDeviceStatus.Connected) OnPortClosing();
        }

        /// <summary>
        /// Disconnect is virtual, so a driver's own teardown (such as ScaleDemo stopping its timer)
        /// runs before the provider is disposed.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            DataProvider.Dispose();
        }
    }
}
