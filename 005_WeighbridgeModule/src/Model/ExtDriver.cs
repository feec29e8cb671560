/*
 * Builds an external driver's record and derives a status from the driver's own ban flag and the
 * last item of the induction list. The status checks ban, then suspension, then a missing
 * induction, and the first case that holds decides the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeighbridgeModule.Model
{
    public class ExtDriver
    {
        public int Id { get; set; }
        public string Company { get; set; }
        public string FirstName { get; set; }
        public string MidName { get; set; }
        public string LastName { get; set; }
        public string Mobile { get; set; }
        public string LastSeenTime { get; set; }
        public ExtDriverStatus Status
        {
            get
            {
                // A ban on the driver or on the latest induction outranks everything else, so a
                // driver who is both banned and suspended reports Banned.
                if (this.Banned || (this.LatestInduction != null && this.LatestInduction.Banned))
                    return ExtDriverStatus.Banned;

                if (this.LatestInduction != null && this.LatestInduction.Suspended)
                    return ExtDriverStatus.Suspended;

                if (this.LatestInduction == null)
                    return ExtDriverStatus.NoInduction;

                return ExtDriverStatus.Normal;
            }
        }
        public bool Banned { get; set; }
        public string BannedReason { get; set; }
        /// <summary>
        /// The latest induction is simply the last list item, so list order decides it. A null or
        /// empty list gives null, which Status reports as NoInduction.
        /// </summary>
        public ExtDriverInduction LatestInduction
        {
            get
            {
                if (this.Inductions == null || this.Inductions.Count == 0)
                    return null;

                return this.Inductions[this.Inductions.Count - 1];
            }
        }

        public string FullName { get { return string.Join(" ", this.FirstName, this.MidName, this.LastName); } }
        /// <summary>
        /// Positive truck numbers (other were removed during import)
        /// </summary>
        public string LinkedTrucks { get; set; }
        public List<ExtDriverInduction> Inductions { get; private set; } = new List<ExtDriverInduction>();
        public List<string> GetLinkedTruckNumbers()
        {
            if (string.IsNullOrWhiteSpace(this.LinkedTrucks))
                return new List<string>();

            // Splits on commas only and drops empty entries, but does not trim spaces, so "12,,34"
            // gives "12" and "34" while "12, 34" gives "12" and " 34".
            return this.LinkedTrucks.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
    
}
