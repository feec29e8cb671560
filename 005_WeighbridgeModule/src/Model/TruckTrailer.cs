/*
 * SQLite-net row for a truck or trailer. It stores the tare weight in kilograms and the gross mass
 * limit in tonnes, and returns each as a new WeightData tagged with that unit.
 */
using System;
using SQLite;
using GenLib.Periphery.Scale;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class TruckTrailer
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public bool Active { get; set; }
        public decimal TareWeightInKg { get; set; }
        public WeightData TareWeight { get { return new WeightData(TareWeightInKg, UnitOfMessure.Kg); } }
        public DateTime? TareWeightExpiryDate { get; set; }
        public bool TareWeightExpired
        {
            get
            {
                // Compares against today's date at midnight, so an expiry date of today is not yet
                // expired, and a missing date never expires.
                return TareWeightExpiryDate != null && TareWeightExpiryDate < System.DateTime.Today;
            }
        }
        public DateTime? TareWeightDate { get; set; }
        public decimal GrossMassLimitInTonne { get; set; }
        public WeightData GrossMassLimit { get { return new WeightData(GrossMassLimitInTonne, UnitOfMessure.T); } }
    }
}
