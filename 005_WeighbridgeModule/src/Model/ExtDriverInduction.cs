/*
 * Records one induction of an external driver at a site, with its date, status flags and a
 * five-slot array of offence counts by level.
 */
using System;

namespace WeighbridgeModule.Model
{
    public class ExtDriverInduction
    {
        public string Id { get; set; }

        public int DriverId { get; set; }

        public decimal SiteNum { get; set; }

        public DateTime InductionDate { get; set; }

        public bool Latest { get; set; }

        public string TermsExplained { get; set; }

        public bool Banned { get; set; }

        public bool Suspended { get; set; }

        public int[] OffencesByLevel = new int[5];
    }
}
