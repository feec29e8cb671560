/*
 * SQLite-net row pairing a vendor number and waste type with a unit of measure, keyed by a string
 * Id.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class VendorDisposalRate
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public decimal VendorNumber { get; set; }
        public string WasteType { get; set; }
        public string Uom { get; set; }
    }
}
