using System;
using GenLib.Periphery.Scale;

namespace WeighbridgeModule.Model
{
    [Serializable]
    internal class Truck
    {
        /// <summary>
        /// Truck number is the table key, so each truck number identifies exactly one stored truck.
        /// </summary>
        [SQLite.Unique]
        [SQLite.PrimaryKey]
        public string TruckNumber { get; set; }
        public string PlateNumber { get; set; }
        public string MdtSerialNum { get; set; }

        /// <summary>
        /// Which special class of codes does this truck have low level permission to enter.
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// A list of container types can be selected. At some sites there can be multiple types of container.
        /// </summary>
        public string ContainerTypes { get; set; }

        /// <summary>
        /// A list of waste types that this truck is certified to legally carry.
        /// </summary>
        public string CertifiedWasteTypes { get; set; }

        /// <summary>
        /// Tare weight can be overridden here.
        /// </summary>
        public decimal TareWeightInKg { get; set; }
        /// <summary>
        /// Built fresh on every read from the stored kilogram value; changing the returned object
        /// does not change TareWeightInKg.
        /// </summary>
        public WeightData TareWeight { get { return new WeightData(TareWeightInKg, UnitOfMessure.Kilogram); } }
        public DateTime? TareWeightExpiryDate { get; set; }
        public DateTime? TareWeightDate { get; set; }

        /// <summary>
        /// Gross Mass Limit (eg, 27)
        /// </summary>
        public decimal GrossMassLimitInTonne { get; set; }
        /// <summary>
        /// Stored in tonnes, so a value of 27 becomes a 27 t weight, not 27 kg.
        /// </summary>
        public WeightData GrossMassLimit { get { return new WeightData(GrossMassLimitInTonne, UnitOfMessure.Tonne); } }

        /// <summary>
        ///  (eg, 5)
        /// </summary>
        /// <remarks>
        /// This number will changed based on siteid. It's the customer number on the entry site.
        /// </remarks>
        public decimal CustomerNumber { get; set; }

        /// <summary>
        /// for example, whether the vehicle has been blocked.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// What does an alert for this truck look like, eg, 'This truck is not allowed on the premises'
        /// </summary>
        public string Alerts { get; set; }

        public string TrailerId { get; set; }

        public Truck() { }
    }
}
