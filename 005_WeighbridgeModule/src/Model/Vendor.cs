/*
 * SQLite-net row for a vendor, keyed by a string Id, holding vendor number, name, classification,
 * waste types, site branch and whether a sub-location is mandatory.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class Vendor
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public decimal VendorNumber { get; set; }
        public string Name { get; set; }
        public VendorClassification Classification { get; set; }

        /// <summary>
        /// Comma delimited waste types
        /// </summary>
        public string WasteTypes { get; set; }
        public bool SubLocationMandatory { get; set; }
        public string SiteBranchId { get; set; } 
    }
}
