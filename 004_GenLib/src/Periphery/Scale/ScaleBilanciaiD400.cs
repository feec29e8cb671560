/*
 * Reads a Bilanciai D400 weight indicator through a DataProvider as CR LF text lines and raises a
 * weight event for each line it can parse. Setting StringFormat fixes how lines are split and, for
 * Mpp, forces the AckNak protocol. ParseTextPayload picks a parser from the configured format, or
 * from the line length in AutoDetect mode, and each parser reads fields at fixed positions before
 * calling OnWeightUpdated with its own event args type. In MPP mode a thread-pool timer is started
 * when the port opens and stopped when it closes. On each tick it sends "MP\r", optionally
 * preceded by "MC\r", to ask for the memorised weight, and each parsed MPP reply is answered with
 * an ACK byte.
 */
using GenLib.Periphery.DataSource;
using GenLib.Utils;
using System;
using System.Threading;

namespace GenLib.Periphery.Scale
{
    public class ScaleBilanciaiD400 : ScaleDevice
    {
        #region Constructors
        /// <summary>
        /// The constructor assigns StringFormat through the property rather than the field. This
        /// applies the line-separation settings to the base device and sets Protocol to AckNak at
        /// construction.
        /// </summary>
        public ScaleBilanciaiD400(DataProvider dataProvider): base(dataProvider, "Bilanciai D400")
        {
            StringFormat = FormatOfString.Mpp;            
        }
        #endregion

        #region Properties
        public ProtocolsForCynclicStrings Protocol
        {
            get { return m_protocol; }
            set
            {
                m_protocol = value;
            }
        }
        public FormatOfString StringFormat
        {
            get { return m_stringFormat; }
            set
            {
                m_stringFormat = value;
                // The setter reapplies the same CR LF character separation on every assignment,
                // whatever the format. Only Mpp also changes Protocol; other formats keep whatever
                // Protocol was last set.
                LineSeparator = "\r\n";
                LineSeparationMode = DataProvider.ModeOfLineSeparation.Characters;
                StripLineSeparator = true;

                if (m_stringFormat == FormatOfString.Mpp)
                {
                    Protocol = ProtocolsForCynclicStrings.AckNak;
                }
            }
        }
        public TypeOfMppReply MppReplyType
        {
            get { return m_mppReplyType; }
            set
            {
                m_mppReplyType = value;
            }
        }
        public bool RetrieveMppDataAutomatically
        {
            get { return m_retrieveMppDataAutomatically; }
            set
            {
                m_retrieveMppDataAutomatically = value;
            }
        }
        /// <summary>
        /// Starts or stops the poll timer to match RetrieveMppDataAutomatically. In the shown code
        /// it runs only from OnPortOpened, so the flag is read when the port opens.
        /// </summary>
        private void UpdateMppDataTimer()
        {
            if (m_retrieveMppDataAutomatically)
            {
                StartMppDataTimer();
            }
            else
            {
                StopMppDataTimer();
            }
        }
        public bool RetrieveMppDataRepeatedly
        {
            get { return m_retrieveMppDataRepeatedly; }
            set
            {
                m_retrieveMppDataRepeatedly = value;
            }
        }
        public bool ClearMppBeforeRetrieve
        {
            get { return m_clearMppBeforeRetrieve; }
            set
            {
                m_clearMppBeforeRetrieve = value;
            }
        } 
        /// <summary>
        /// Values below 500 are raised to 500; for example, 200 becomes 500, so requests are never
        /// sent more often than twice a second. StartMppDataTimer reads the field only when it
        /// runs.
        /// </summary>
        public int RetrieveMppDataIntervalInMs
        {
            get { return m_retrieveMppDataIntervalInMs; }
            set 
            { 
                m_retrieveMppDataIntervalInMs = value;
                if (m_retrieveMppDataIntervalInMs < 500)
                {
                    m_retrieveMppDataIntervalInMs = 500;
                }
            }
        }
        #endregion

        #region Overrides 

        protected override void OnPortOpened()
        {
            base.OnPortOpened();

            // The timer is started only after the base class has finished its own open handling,
            // so the first tick can find the device connected.
            UpdateMppDataTimer();
        }
        protected override void OnPortClosing()
        {
            base.OnPortClosing();

            // Stopping disarms the timer but keeps the object, which the next StartMppDataTimer
            // reuses.
            StopMppDataTimer();
        }
        private void StartMppDataTimer()
        {
            if (m_retrieveMppDataTimer == null)
            {
                // The timer is created lazily, once per device, and its callback runs on a
                // thread-pool thread.
                m_retrieveMppDataTimer = new Timer(OnRetrieveMppDataTimerCallback);
            }
            // A due time of 0 sends the first request immediately, and the period then repeats it
            // every RetrieveMppDataIntervalInMs milliseconds.
            m_retrieveMppDataTimer.Change(0, m_retrieveMppDataIntervalInMs);
        }
        private void StopMppDataTimer()
        {
            if (m_retrieveMppDataTimer != null)
            {
                // A value of -1 is Timeout.Infinite for both due time and period, which disarms
                // the timer without disposing it.
                m_retrieveMppDataTimer.Change(-1, -1);
            }
        }
        private void OnRetrieveMppDataTimerCallback(object state)
        {
            // A tick that arrives while the previous one is still running is skipped.
            if (Interlocked.CompareExchange(ref m_retrieveInProgress, 1, 0) != 0)
            {
                return;
            }
            try
            {
                // Ticks do nothing unless the device is Connected and the format is Mpp or
                // AutoDetect. The timer itself keeps running in that case.
                if (this.Status == PeripheryDeviceStatus.Connected)
                {
                    if (StringFormat == FormatOfString.Mpp || StringFormat == FormatOfString.AutoDetect)
                    {
                        // In one-shot mode the timer is stopped before the request is sent. As a
                        // result, only one MP request goes out per port open, on the first tick
                        // that reaches this point.
                        if (!RetrieveMppDataRepeatedly)
                        {
                            Log.Add("Stopping timer because RetrieveMppDataRepeatedly is false.", LogSource);
                            StopMppDataTimer();
                        }
                        this.RequestMppMemorisedWeight();
                    }
                }
            }
            finally
            {
                // The flag is reset in finally, so an exception from the request cannot block
                // every later tick.
                Interlocked.Exchange(ref m_retrieveInProgress, 0);
            }
        }   
        /// <summary>
        /// An "OK" line is accepted without raising any event. In AutoDetect mode the length
        /// chooses the parser: 7 selects CbString, 28 selects ExtendedString, and 2, 22, 25 or 30
        /// select Mpp. Any other length stays AutoDetect and fails as an unknown format.
        /// </summary>
        protected override bool ParseTextPayload(string payload, out string failReason)
        {
            failReason = null;
            Log.Add(string.Format("Parsing:\"{0}\"", payload), LogSource);

            if (payload.Equals("OK", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // A local copy is used, so detection never changes the configured StringFormat for
            // later lines.
            FormatOfString formatToProcess = StringFormat;

            // auto detection
            if (formatToProcess == FormatOfString.AutoDetect)
            {
                switch (payload.Length)
                {
                    case 7: // CbString format
                        formatToProcess = FormatOfString.CbString;
                        break;
                    case 2: // MPP no-stored-weight reply ("NP")
                        formatToProcess = FormatOfString.Mpp;
                        break;
                    case 28: // Extended String format
                        formatToProcess = FormatOfString.ExtendedString;
                        break;
                    case 22: // Standard MPP format. Note: : NET 1234567 PP    :: 20 CR LF
                    case 25: // MPP format With Terminal # (Note: NET 1234567 PP    :: 20 TTT CR LF)
                    case 30: // MPP format With Serial # ( Note: NET 1234567 PP    :: 20 I   SSSSSSSS CR LF)
                        formatToProcess = FormatOfString.Mpp;
                        break;
                }
            }

            if (formatToProcess == FormatOfString.Mpp)
            {
                return ParseMppFormat(payload, out failReason);
            }
            else if (formatToProcess == FormatOfString.CbString)
            {
                return ParseCbStringFormat(payload, out failReason);
            }
            else if (formatToProcess == FormatOfString.ExtendedString)
            {
                return ParseExtendedStringFormat(payload, out failReason);
            }
            else if (formatToProcess == FormatOfString.RAW)
            {
                // A raw string has no fixed positions: the first number and the unit after it.
                WeightData wd;
                // A RAW line raises a plain WeightUpdatedEventArgs with whatever weight type
                // WeightData.TryParse assigns.
                if (!WeightData.TryParse(payload, out wd))
                {
                    failReason = string.Format("Unable to parse data: \"{0}\"", payload);
                    return false;
                }
                OnWeightUpdated(new WeightUpdatedEventArgs(wd));
                return true;
            }
            else
            {
                failReason = "Unknown string format.";
                return false;
            }
        }
        /// <summary>
        /// Accepts only 7-character lines and always reports a net weight, keeping the unit that
        /// the parameterless WeightData constructor gives.
        /// </summary>
        private bool ParseCbStringFormat(string payload, out string failReason)
        {
            failReason = null;
            if (payload.Length != 7)
            {
                failReason = "Invalid string length";
                return false;
            }

            string terminalNumetr = payload.Substring(1, 1);

            // Characters 2 to 6 hold the amount. Character 0 is not examined by this method.
            string weight = payload.Substring(2, 5);
            WeightData wd = new WeightData();
            float val;
            if (WeightData.TryParseWeightAmount(weight, out val))
            {
                wd.Amount = val;
            }
            else
            {
                failReason = string.Format("Failed to parse net weight: \"{0}\"", weight);
                return false;
            }

            wd.WeightType = WeightType.Net;

            OnWeightUpdated(new WeightUpdatedEventArgs(wd));
            return true;
        }
        /// <summary>
        /// Accepts only 28-character lines. Net is read from characters 2 to 10, tare from 11 to
        /// 19, and one unit from 21 to 22 that both values share. The unit is checked first, so a
        /// bad unit fails the line before either amount is parsed.
        /// </summary>
        private bool ParseExtendedStringFormat(string payload, out string failReason)
        {
            failReason = null;
            if (payload.Length != 28)
            {
                failReason = "Invalid string length";
                return false;
            }

            string uom = payload.Substring(21, 2);
            UnitOfMessure eUom = UnitOfMessure.Unknown;
            if (!WeightData.TryParseUnitOfMeasurement(uom, out eUom))
            {
                failReason = string.Format("Failed to parse UOM: \"{0}\"", uom);
                return false;
            }

            string value = payload.Substring(2, 9);
            float val;
            if (!WeightData.TryParseWeightAmount(value, out val))
            {
                failReason = string.Format("Failed to parse net weight: \"{0}\"", value);
                return false;
            }
            WeightData wdNet = new WeightData(val, eUom);
            wdNet.WeightType = WeightType.Net;

            value = payload.Substring(11, 9);
            if (!WeightData.TryParseWeightAmount(value, out val))
            {
                failReason = string.Format("Failed to parse tare weight: \"{0}\"", value);
                return false;
            }
            WeightData wdTare = new WeightData(val, eUom);
            wdTare.WeightType = WeightType.Tare;

            // Net travels as the event's Weight and tare as its TareWeight.
            OnWeightUpdated(new ExtendedStringWeightEventArgs(wdNet, wdTare));

            return true;
        }
        /// <summary>
        /// Handles both the two-character "NP" reply, meaning no stored weight, and full weight
        /// replies. A line that fails ParseMppWeight returns before the ACK and before the event,
        /// so the device gets no reply to it.
        /// </summary>
        private bool ParseMppFormat(string payload, out string failReason)
        {
            failReason = null;

            MppWeightEventArgs eventData = new MppWeightEventArgs(MppReplyType);
            if (payload.Equals("NP", StringComparison.OrdinalIgnoreCase))
            {
                eventData.ScaleStatus = MppScaleStatus.NoData;
                eventData.Weight.WeightType = WeightType.Unknown;
            }
            else
            {
                if (!ParseMppWeight(payload, eventData, ref failReason))
                {
                    return false;
                }
            }

            // Because an Mpp StringFormat always forces AckNak, this condition matters only in
            // AutoDetect mode, where the ACK depends on Protocol alone.
            if ((Protocol == ProtocolsForCynclicStrings.AckNak) || (StringFormat == FormatOfString.Mpp))
            {
                SendAck();
            }

            OnWeightUpdated(eventData);
            return true;
        }
        /// <summary>
        /// Fields sit at fixed positions shifted by offset. Standard: status at 3 to 9, weight at
        /// 10 to 17, unit at 18 to 19. TerminalNumber: terminal at 3 to 5, offset 3, so status is
        /// at 6 to 12, weight at 13 to 20 and unit at 21 to 22. SerialNumber: serial at 3 to 10,
        /// offset 8, so the unit ends at 27.
        /// </summary>
        private bool ParseMppWeight(string payload, MppWeightEventArgs args, ref string failReason)
        {
            int offset = 0;
            bool isLengthIllegal = false;

            TypeOfMppReply mppType = MppReplyType;
            // Auto detection accepts only the exact lengths 22, 25 and 30. Any other length fails
            // with its length in failReason.
            if (mppType == TypeOfMppReply.AutoDetect)
            {
                switch (payload.Length)
                {
                    case 22: // Standard MPP format. Note: : NET 1234567 PP    :: 20 CR LF
                        mppType = TypeOfMppReply.Standard;
                        break;
                    case 25: // MPP format With Terminal # (Note: NET 1234567 PP    :: 20 TTT CR LF)
                        mppType = TypeOfMppReply.TerminalNumber;
                        break;
                    case 30: // MPP format With Serial # ( Note: NET 1234567 PP    :: 20 I   SSSSSSSS CR LF)
                        mppType = TypeOfMppReply.SerialNumber;
                        break;
                    default:
                        failReason = string.Format("Invalid data length: {0}", payload.Length);
                        return false;
                }
            }

            if (mppType == TypeOfMppReply.Standard || mppType == TypeOfMppReply.MissingCount)
            {
                // An explicitly configured reply type only requires a minimum length, so longer
                // lines are parsed at the same positions. Without the count the reply ends after
                // the unit.
                if (payload.Length < (mppType == TypeOfMppReply.MissingCount ? 20 : 22))
                {
                    isLengthIllegal = true;
                }
            }
            else if (mppType == TypeOfMppReply.TerminalNumber)
            {
                if (payload.Length < 25)
                {
                    isLengthIllegal = true;
                }
                else
                {
                    args.MppTerminalNumber = payload.Substring(3, 3);
                    offset = 3;
                }
            }
            else
            {
                // Any reply type not matched above, which in practice is SerialNumber, needs at
                // least 30 characters.
                if (payload.Length < 30)
                {
                    isLengthIllegal = true;
                }
                else
                {
                    args.MppSerialNumber = payload.Substring(3, 8);
                    offset = 8;
                }
            }

            if (isLengthIllegal)
            {
                failReason = string.Format("String too shor: {0}.", payload.Length);
                return false;
            }

            // Each field is trimmed, so padding spaces do not affect the status or unit
            // comparisons.
            string status = payload.Substring(3 + offset, 7).Trim();
            string weight = payload.Substring(10 + offset, 8).Trim();
            string uom = payload.Substring(18 + offset, 2).Trim();

            // Status text is compared ignoring case. Any text not listed here counts as Normal.
            MppScaleStatus s = MppScaleStatus.Normal;
            if (status.Equals("NO STAB", StringComparison.OrdinalIgnoreCase))
            {
                s = MppScaleStatus.WeightNotStable;
            }
            else if (status.Equals("NO VAL", StringComparison.OrdinalIgnoreCase))
            {
                s = MppScaleStatus.WeightNotValid;
            }
            else if (status.Equals("ERRMEM", StringComparison.OrdinalIgnoreCase))
            {
                s = MppScaleStatus.MemorisationError;
            }
            else
            {
                s = MppScaleStatus.Normal;
            }

            string mppIdCode = string.Empty;
            // Only a Normal status keeps its text as MppIdCode. Error statuses leave MppIdCode
            // empty.
            if (s == MppScaleStatus.Normal)
            {
                // typically it = "NET"...
                mppIdCode = status;
            }

            args.ScaleStatus = s;
            args.MppIdCode = mppIdCode; // typically it = "NET"...

            float val;
            // The weight is parsed even when the status reports an error, and a bad amount or unit
            // fails the whole line.
            if (!WeightData.TryParseWeightAmount(weight, out val))
            {
                failReason = string.Format("Failed to parse weight: \"{0}\"", weight);
                return false;
            }

            UnitOfMessure u;
            if (!WeightData.TryParseUnitOfMeasurement(uom, out u))
            {
                failReason = string.Format("Failed to parse UOM: \"{0}\"", uom);
                return false;
            }

            // The zero weight set by the constructor is replaced, so the reported unit is the one
            // from the reply.
            args.Weight = new WeightData(val, u);

            return true;
        }
        private void SendAck()
        {
            Send(_ackMessage);
        }
        private void SendNak()
        {
            Send(_nakMessage);
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// This method can run on the timer thread or be called directly, and it returns whatever
        /// Send returns for "MP\r". When clearing is enabled it blocks for 500 ms. During that
        /// wait, timer ticks are skipped by the in-progress flag rather than queued.
        /// </summary>
        public string RequestMppMemorisedWeight()
        {
            if (ClearMppBeforeRetrieve)
            {
                Log.Add("ClearMppBeforeRetrieve is true.", LogSource);
                ClearMppMemorisedWeight();
                Thread.Sleep(500); // sleep a while to allow device storage to be cleared. 
            }

            Log.Add(@"Sending ""MP\r""", LogSource);
            return Send("MP\r");
        }
        /// <summary>
        /// Sends "MC\r" to clear the memorised weight and returns the result of Send.
        /// </summary>
        public string ClearMppMemorisedWeight()
        {
            Log.Add(@"Sending ""MC\r""", LogSource);
            return Send("MC\r");
        }       

        #endregion

        #region Nested Classes and Enums
        /// <summary>
        /// The format chosen for incoming lines. In ParseTextPayload, AutoDetect is resolved per
        /// line from its length.
        /// </summary>
        public enum FormatOfString
        {
            AutoDetect,

            /// <summary>
            /// "S US NNNNNi"
            ///  S:status, U:terminal, S:sign, N:number, i:interpuntion
            /// </summary>
            CbString,

            /// <summary>
            /// "OP UMN1 S NNNNNNNi UMN2 S NNNNNNNi"
            /// OP:display mode, U:unit, M:multiplier, N1:Net weight, S1:net weight sign
            /// N2:tare weight, S2:tare weight sign.
            /// </summary>
            ExtendedString,


            Mpp,

            /// <summary>
            /// Any other string: the first number in it and the unit after it.
            /// </summary>
            RAW
        }
        /// <summary>
        /// Stored by the device. The shown code reads it only when deciding whether to ACK an MPP
        /// reply.
        /// </summary>
        public enum ProtocolsForCynclicStrings
        {
            AckNak,
            Cyclic,
            OnRequest
        }
        /// <summary>
        /// Selects the field layout in ParseMppWeight. AutoDetect picks the layout from the exact
        /// line length.
        /// </summary>
        public enum TypeOfMppReply
        { 
            AutoDetect,
            Standard,
            TerminalNumber,
            SerialNumber,
            /// <summary>
            /// Standard reply without the trailing count.
            /// </summary>
            MissingCount
        }

        /// <summary>
        /// Event args for MPP replies. The internal constructor starts with a zero weight and
        /// Normal status, and ParseMppFormat fills in the rest.
        /// </summary>
        public class MppWeightEventArgs : WeightUpdatedEventArgs
        {
            internal MppWeightEventArgs(TypeOfMppReply replyType): this(WeightData.Zero, replyType, MppScaleStatus.Normal)
            {
            }

            public MppWeightEventArgs(WeightData weight, TypeOfMppReply replyType, MppScaleStatus status) : base(weight)
            {
                ReplyType = replyType;
                ScaleStatus = status;
            }

            public readonly TypeOfMppReply ReplyType;
            public string MppIdCode;
            public string MppTerminalNumber;
            public string MppSerialNumber;
            public MppScaleStatus ScaleStatus;
        }
        /// <summary>
        /// Carries the net weight as Weight and the tare as TareWeight.
        /// </summary>
        public class ExtendedStringWeightEventArgs : WeightUpdatedEventArgs
        {
            public ExtendedStringWeightEventArgs(WeightData weight, WeightData tareWeight): base(weight)
            {
                TareWeight = tareWeight;
            }

            public readonly WeightData TareWeight;
        }
        /// <summary>
        /// NoData comes only from the "NP" reply. The other error values come from the status field
        /// text.
        /// </summary>
        public enum MppScaleStatus
        {
            Normal,
            WeightNotStable,
            WeightNotValid,
            MemorisationError,
            NoData
        }
        #endregion

        #region Fields and Consts
        private ProtocolsForCynclicStrings m_protocol;
        private FormatOfString m_stringFormat = FormatOfString.Mpp;
        /// <summary>
        /// This device defaults to the Standard layout, so AutoDetect applies only when it is set
        /// explicitly.
        /// </summary>
        private TypeOfMppReply m_mppReplyType = TypeOfMppReply.Standard;
        private bool m_retrieveMppDataRepeatedly;
        private bool m_retrieveMppDataAutomatically = true;
        /// <summary>
        /// With both true and the flag below false, the timer sends one request, preceded by a
        /// clear, on each port open.
        /// </summary>
        private bool m_clearMppBeforeRetrieve = true;
        private int m_retrieveMppDataIntervalInMs = 500;
        private Timer m_retrieveMppDataTimer;
        /// <summary>
        /// Holds 0 while idle and 1 while a timer callback runs. It is changed only through
        /// Interlocked calls.
        /// </summary>
        private int m_retrieveInProgress;

        private static readonly string LogSource = "ScaleBilanciaiD400";

        /// <summary>
        /// The single ACK byte that ParseMppFormat sends after each successfully parsed MPP reply.
        /// </summary>
        private byte[] _ackMessage = new byte[] { 0x06 };
        private byte[] _nakMessage = new byte[] { 0x15 };
        #endregion
    }
}
