/*
 * Stores a terms code with its description and branch as a SQLite row keyed by a string id.
 */
using SQLite;
using System;

namespace WeighbridgeModule.Model
{
    [Serializable]
    public class TermsCode
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string BranchId { get; set; }
    }
}
