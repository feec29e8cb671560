/*
 * SQLite-mapped waste type row keyed by a unique string Id, with its code, description,
 * instructions, service functions, site number and flags.
 */
using SQLite;

namespace WeighbridgeModule.Model
{
    [System.Serializable]
    internal class WasteType
    {
        [PrimaryKey]
        [Unique]
        public string Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string SpecialInstructions { get; set; }
        public TicketServiceFunction InstructionServiceFunction { get; set; }
        public TicketServiceFunction ServiceFunction { get; set; }
        public decimal SiteNumber { get; set; }
        /// <summary>
        /// A new instance starts active unless Active is set otherwise.
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>
        /// Excluded from the table, so it is never read from or written to the database and stays
        /// at its initializer's value.
        /// </summary>
        [Ignore]
        public bool CertByTruck { get; set; } = true; //set to true for migration
        public bool WasteIdRequired { get; set; }
        public string Questions { get; set; }
    }
}
