/*
 * Describes one bin on a job, with its identity, waste type, weight, lift state and the hopper it
 * should be emptied into. A new item starts scheduled and not lifted. A weight of zero is treated
 * as no weight recorded. GetNewIntId hands out internal ids taken from the clock, and constructors
 * never assign IntId.
 */
using System;

namespace RMSLib.AppData.BinCollecting
{
    public class BinItem
    {
        #region constructors
        /// <summary>
        /// By default a bin is expected to be picked up and has not yet been lifted.
        /// </summary>
        public BinItem()
        {
            this.IsScheduled = true;
            Lifted = false;
        }

        public BinItem(string wasteType)
            : this()
        {
            this.WasteType = wasteType;
        }

        /// <summary>
        /// Shared by all instances. It holds the last id handed out so the next call can differ
        /// from it.
        /// </summary>
        static long _lastIntId = 0;
        /// <summary>
        /// Spins until the clock's tick count moves past the last value returned. That way two
        /// consecutive calls never return the same id, even when they fall within one tick, which
        /// is 100 ns.
        /// </summary>
        public static long GetNewIntId()
        {
            var l = DateTime.Now.Ticks;
            while (_lastIntId == l)
            {
                l = DateTime.Now.Ticks;
            }

            _lastIntId = l;
            return l;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the Internal ID to identify this item.
        /// </summary>
        public long IntId { get; set; }

        /// <summary>
        /// Gets or sets the job number of this item.
        /// </summary>
        public string JobNumber { get; set; }

        /// <summary>
        /// Gets or sets the ID of the bin.
        /// </summary>
        public string BinID { get; set; }

        /// <summary>
        /// Gets or sets the bin type of the bin.
        /// </summary>
        public string BinType { get; set; }

        /// <summary>
        /// Gets or sets the waste type of the bin.
        /// </summary>
        public string WasteType { get; set; }

        /// <summary>
        /// Gets or sets the weight of bin in kg.
        /// </summary>
        public float WeightInKg { get; set; }

        /// <summary>
        /// Indicates whether the RFID Tag is detected.
        /// </summary>
        public bool RfidTagDetected { get; set; }

        /// <summary>
        /// Indicates whether the weight has been recorded.
        /// </summary>
        public bool HasWeight { get { return !this.WeightInKg.Equals(0); } }

        /// <summary>
        /// Determine whether the bin associated with this item has been lifted.
        /// </summary>
        public bool Lifted { get; set; }

        /// <summary>
        /// Gets or sets the ID of the hopper on the truck that this bin should
        /// be unload to.
        /// </summary>
        public string HopperNum { get; set; }

        /// <summary>
        /// Gets or sets whether this bin is scheduled to be picked up.
        /// </summary>
        public bool IsScheduled { get; set; }

        #endregion

        #region override

        /// <summary>
        /// Returns a human-readable string representation of this BinItem.
        /// </summary>
        /// <returns>A string representation of this item.</returns>
        public override string ToString()
        {
            // IntId, RfidTagDetected and HopperNum are left out of this text.
            return string.Format(
                "JobNumber=\"{0}\", " +
                "BinID=\"{1}\", " +
                "BinType={2}, " +
                "WasteType={3}, " +
                "WeightInKg={4}, " +
                "Lifted={5}, " +
                "IsScheduled={6}",
                this.JobNumber,
                this.BinID,
                this.BinType,
                this.WasteType,
                this.WeightInKg,
                this.Lifted,
                this.IsScheduled);
        }

       
        #endregion

       
    }
}
