/*
 * Collects the signals recorded for one bin lift: a status, an RFID tag with its time, an arm lift
 * with its time, an optional weight with its time, and the hopper and waste type. The Expecting
 * flags say which of these signals are required, and HasMissingData checks them against what has
 * arrived. BinLiftEventArgs carries a batch of lifts, and HopperWasteType pairs a hopper with a
 * waste type.
 */
using System;


namespace RMSLib.AppData.BinCollecting
{
    public class BinLiftData
    {
        private string m_jobNumber;
        private BinLiftStatus m_status;
        private string m_rfidTagID;
        private bool m_rfidTagDetected;
        private DateTime m_rfidTagTime;
        private float? m_weightInKg;
        private string m_hopperNum;
        private string m_wasteType;
        /// <summary>
        /// DateTime.MinValue means no weight time has been recorded.
        /// </summary>
        private DateTime m_weightTime = DateTime.MinValue;

        #region constructors

        /// <summary>
        /// FirstSignalTime is reset before Status is set. Setting Status to Lifting then stamps the
        /// current time, and swapping the two lines would wipe that stamp.
        /// </summary>
        public BinLiftData()
        {
            this.FirstSignalTime = DateTime.MinValue;
            Status = BinLiftStatus.Lifting;
        }

        public BinLiftData(string wasteType)
            : this()
        {
            this.WasteType = wasteType;
        }

        #endregion

        #region properties

        public DateTime FirstSignalTime
        {
            get;
            private set;
        }

        public string JobNumber
        {
            get { return m_jobNumber; }
            set { m_jobNumber = value; }
        }

        public Building Building
        {
            get;
            set;
        }

        /// <summary>
        /// FirstSignalTime is stamped only the first time the status becomes Lifting. Later changes
        /// of status never move it.
        /// </summary>
        public BinLiftStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;

                if ( m_status == BinLiftStatus.Lifting && this.FirstSignalTime == DateTime.MinValue)
                {
                    this.FirstSignalTime = DateTime.Now;
                }
            }
        }

        public bool ExpectingArmLift { get; set; }
        public bool ExpectingRfidTag { get; set; }
        public bool ExpectingWeight { get; set; }

		/// <summary>
		/// Reports missing data only for signals marked as expected. For example, if a tag and a
		/// weight are expected and the tag has arrived but the weight is still null, this returns
		/// true. With no Expecting flags set it is always false.
		/// </summary>
		public bool HasMissingData
		{
			get
			{
				if (this.ExpectingRfidTag && !this.HasRfidTag)
					return true;
				else if (this.ExpectingArmLift && !this.ArmLifted)
					return true;
				else if (this.ExpectingWeight && !this.HasWeight)
					return true;
				return false;
			}
		}
	
        public bool ArmLifted { get; set; }
       
        public DateTime ArmLiftedTime { get; set; }

        public string RfidTagID
        {
            get { return m_rfidTagID; }
            set { m_rfidTagID = value; }
        }

        public bool HasRfidTag
        {
            get { return m_rfidTagDetected; }
            set { m_rfidTagDetected = value; }
        }

        public DateTime RfidTagTime
        {
            get { return m_rfidTagTime; }
            set { m_rfidTagTime = value; }
        }

        public float? WeightInKg
        {
            get { return m_weightInKg; }
            set { m_weightInKg = value; }
        }

        /// <summary>
        /// A recorded weight of 0 still counts as a weight, unlike BinItem.HasWeight.
        /// </summary>
        public bool HasWeight { get { return m_weightInKg.HasValue; } }

        public DateTime WeightTime
        {
            get { return m_weightTime; }
            set { m_weightTime = value; }
        }

        public string HopperNum
        {
            get { return m_hopperNum; }
            set { m_hopperNum = value; }
        }

        public string WasteType
        {
            get { return m_wasteType; }
            set { m_wasteType = value; }
        }

        #endregion

        public override string ToString()
        {
            // A missing weight prints as an empty value before "Kg".
            return string.Format("BinLiftData [Status:{0}, RFIDTag:{1}, ArmLifted:{2}, Weight:{3} Kg, Job:{4}]", this.Status, this.RfidTagID, this.ArmLifted, this.WeightInKg, this.JobNumber);
        }
    }

    public class BinLiftEventArgs : EventArgs
    {
         /// <summary>
         /// Holds a copy of the list passed to the constructor, so later changes to the caller's
         /// list are not seen. The BinLiftData objects themselves are shared, not copied.
         /// </summary>
         System.Collections.Generic.List<BinLiftData> m_liftedBins = new System.Collections.Generic.List<BinLiftData>();

        public BinLiftEventArgs(System.Collections.Generic.List<BinLiftData> bins)
        {
            m_liftedBins.AddRange(bins);
        }

        public System.Collections.Generic.List<BinLiftData> LiftedBins { get { return m_liftedBins; } }
    }

    public class HopperWasteType
    {
        public string HopperNum;
        public string WasteType;
    }

}
