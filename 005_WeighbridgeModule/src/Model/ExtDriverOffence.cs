/*
 * Describes one overweight offence by an external driver and ranks it by how far the weight
 * exceeds the allowed maximum. The constructor gives each offence a new GUID id and the current
 * local time.
 */
using GenLib.Periphery.Scale;
using GenLib.Utils;
using System;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    public class ExtDriverOffence
    {
        public static readonly int[] MaxPercent = new int[] { 100, 105, 120 };
        public static readonly int[] MaxOffenceAllowed = new int[] { 3, 2, 1, 1, 1 };
        public static readonly int OffenceLevelCount = 3;

        public ExtDriverOffence()
        {
            Id = Guid.NewGuid().ToString();
            Time = DateTime.Now;
        }

        public string Id { get; set; }

        public int DriverId { get; set; } = -1;

        public ExtDriver Driver { get; set; }

        public OverweightType OverweightType { get; set; }

        public WeightData Weight { get; set; } = WeightData.Zero;

        public WeightData MaxWeight { get; set; } = WeightData.Zero;

        public WeightData Overweight
        {
            get { return this.Weight - this.MaxWeight; }
        }

        /// <summary>
        /// The ratio of weight to maximum weight in kilograms, so 1.1 means 10% over.
        /// </summary>
        public float Percent
        {
            get { return Weight.AmountInKg / MaxWeight.AmountInKg; }
        }

        /// <summary>
        /// Percent scaled to 100 is compared with MaxPercent: 100% or less gives -1, 103% gives 0,
        /// 110% gives 1 and 130% gives 2. The result is the number of thresholds exceeded minus
        /// one.
        /// </summary>
        public int GetOffenceLevel()
        {
            float weight = this.Percent * 100;
            if (weight <= MaxPercent[0]) return -1;
            int i = 0;
            for (; i < MaxPercent.Length && weight > MaxPercent[i]; ++i) ;
            return i - 1;
        }

        public decimal SiteNum { get; set; }

        public DateTime Time { get; set; }

        public string TruckNum { get; set; }

        public string TrailerID { get; set; }

        public bool Printed { get; set; }

        public DateTime PrintedTime { get; set; }
    }
}
