/*
 * SQLite-net row for a vehicle class, keyed by an auto-incremented integer, with lift type, gross
 * and tare weights and a capacity volume.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class VehicleClass
    {
        [PrimaryKey, AutoIncrement, Unique]
        public int Id { get; set; }
        public string Class { get; set; }
        public string Description { get; set; }
        public string LiftType { get; set; }
        public decimal GrossWeightTn { get; set; }
        public decimal TareWeightTn { get; set; }
        public decimal CapacityVolumeKL { get; set; }
    }
}
