/*
 * Models one serviced address: a display address built from an optional address match or a
 * fallback string, a map position with a distance and relative angle worked out from a given
 * point, job counters, and the job stops at the address with a selected index. Job lookups walk
 * the stop list in order and ask each stop's row for a bin that matches a lift. Sorting uses a
 * cached key built from locality, street and zero-padded house number. A separate comparer orders
 * free-form address text.
 */
using System;
using System.Collections.Generic;
using Cydelio;
using GenLib.Utils;

namespace RMSLib.AppData
{
    public class Building
    {
        /// <summary>
        /// When set, the address properties are built from its parts; when null they fall back to
        /// the text stored through the Address setter.
        /// </summary>
        public mvAddressMatch? AddressMatch;

        /// <summary>
        /// A single shared placeholder instance with fallback text, and the same mutable object is
        /// returned to every caller.
        /// </summary>
        private static Building _none;
        static Building()
        {
            _none = new Building();
            _none.Address = "Location not available";
        }
        public static Building None
        {
            get { return _none; }
        }

        /// <summary>
        /// The setter only stores the fallback text, so it has no visible effect while AddressMatch
        /// has a value.
        /// </summary>
        public string Address
        {
            get
            {
                string address = string.Empty;

                if (AddressMatch.HasValue)
                {
                    address += AddressMatch.Value.sNumber;
                    address += " " + AddressMatch.Value.sStreetName;
                    address += " " + AddressMatch.Value.sStreetType;
                    // The full form is number, street name and type, then a comma and the
                    // locality, e.g. "12A Main St, Northside".
                    address += ", " + AddressMatch.Value.sLocality;
                }
                else
                {
                    address = m_alternativeAddress;
                }

                return address;
            }
            set
            {
                m_alternativeAddress = value;
            }
        }

        /// <summary>
        /// Built the same way as Address but without the locality.
        /// </summary>
        public string ShortAddress
        {
            get
            {
                string address = string.Empty;

                if (AddressMatch.HasValue)
                {
                    address += AddressMatch.Value.sNumber;
                    address += " " + AddressMatch.Value.sStreetName;
                    address += " " + AddressMatch.Value.sStreetType;
                }
                else
                {
                    address = m_alternativeAddress;
                }

                return address;
            }
        }

        /// <summary>
        /// The sort key is computed once and cached, and the cache is refilled only while it is
        /// empty, so later changes to AddressMatch or Address don't move a building in the sort
        /// order.
        /// </summary>
        private string AddressToCompare
        {
            get
            {
                if (string.IsNullOrEmpty(m_addressToCompare))
                {
                    if (AddressMatch.HasValue)
                    {
                        //Generate address for sorting
                        string address = string.Empty;

                        address += AddressMatch.Value.sLocality;
                        address += " " + AddressMatch.Value.sStreetName;
                        address += " " + AddressMatch.Value.sStreetType;

                        // The leading digits of the number are padded to six so that text order
                        // follows numeric order: "12A" splits at index 2 and becomes "000012A",
                        // and "7" has no letter and becomes "000007".
                        string number = AddressMatch.Value.sNumber;
                        int splitIndex = -1;

                        for (int i = 0; i < number.Length; i++)
                        {
                            if (!char.IsDigit(number[i]))
                            {
                                splitIndex = i;
                                break;
                            }
                        }

                        // A number that starts with a non-digit gives index 0 and is padded as a
                        // whole, so "A3" becomes "0000A3".
                        if (splitIndex > 0)
                        {
                            number = number.Substring(0, splitIndex).PadLeft(6, '0') + number.Substring(splitIndex);
                        }
                        else
                        {
                            number = number.PadLeft(6, '0');
                        }

                        // The key reads locality, street name, street type, then the padded
                        // number, so buildings group by locality first.
                        address += "," + number;

                        m_addressToCompare = address;
                    }
                    else
                    {
                        m_addressToCompare = m_alternativeAddress;
                    }
                }

                return m_addressToCompare;
            }
        }

        /// <summary>
        /// Comparison delegate for sorting: the same reference or two nulls give 0, a null sorts
        /// before any building, and otherwise the cached keys are compared with string.CompareTo,
        /// which is culture-sensitive.
        /// </summary>
        public static int AddressComparer(Building a, Building b)
        {
            if (a == b)
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            return a.AddressToCompare.CompareTo(b.AddressToCompare);
        }

        /// <summary>
        /// Orders free-form address strings and does not use the cached key. Null or empty strings
        /// sort first, and equal strings give 0.
        /// </summary>
        public static int CompareAddress(string a, string b)
        {
            if (a == b)
            {
                return 0;
            }

            if (String.IsNullOrEmpty(a))
            {
                return -1;
            }

            if (String.IsNullOrEmpty(b))
            {
                return 1;
            }

            a = a.ToLower();
            b = b.ToLower();

            // Both comma and space split the text and empty tokens are dropped, so "12 Main St,
            // Northside" gives 12, main, st, northside.
            char[] space = ", ".ToCharArray();

            string[] pa = a.Split(space, StringSplitOptions.RemoveEmptyEntries);
            string[] pb = b.Split(space, StringSplitOptions.RemoveEmptyEntries);

            // When each side has at least two tokens, the second token (the street name in
            // number-first text) decides first and the first token breaks ties.
            if (pa.Length >= 2 && pb.Length >= 2)
            {
                int c1 = pa[1].CompareTo(pb[1]);

                if (c1 != 0)
                {
                    return c1;
                }

                // First tokens are left-padded to eight characters, so "3" and "12" compare as
                // "00000003" before "00000012"; tokens of eight or more characters are compared as
                // they are.
                string pivot = "00000000";

                string numa = pa[0];
                string numb = pb[0];

                if (numa.Length < pivot.Length)
                {
                    numa = pivot.Substring(0, pivot.Length - numa.Length) + numa;
                }

                if (numb.Length < pivot.Length)
                {
                    numb = pivot.Substring(0, pivot.Length - numb.Length) + numb;
                }

                return numa.CompareTo(numb);
            }

            // If either side has fewer than two tokens, the whole lower-cased strings are
            // compared.
            return a.CompareTo(b);
        }

        public double Latitude;
        public double Longitude;
        /// <summary>
        /// Distance and Angle hold the results of the last UpdateDistanceAndAngleTo call and are
        /// not refreshed otherwise.
        /// </summary>
        public double Distance;
        public double Angle;

        public double Rank;


        private string m_addressToCompare = string.Empty;
        private string m_alternativeAddress = string.Empty;

        /// <summary>
        /// These counters are plain fields set from outside; nothing here keeps them in step with
        /// Jobs.
        /// </summary>
        public int TotalJobCount;
        public int PendingJobCount;
        public int FailedJobCount;
        public int CompletedJobCount;

        public bool HasAlert;
        private string m_alert;
        public string Alert
        {
            get { return m_alert; }
            set { m_alert = value; }
        }

        /// <summary>
        /// Distance is the spherical distance times 1000, with longitude passed before latitude for
        /// each point. Angle is the bearing from the given point to the building, taken relative to
        /// the given heading.
        /// </summary>
        public void UpdateDistanceAndAngleTo(double lat, double lng, double direction)
        {
            Distance = GenLib.Utils.Mapping.sphDistance(this.Longitude, this.Latitude, lng, lat) * 1000;

            double bearing1 = GenLib.Utils.Mapping.bearingBtwPoints(lat, lng, this.Latitude, this.Longitude);

            if (bearing1 < 0)
            {
                bearing1 = bearing1 + 360;
            }
            if (bearing1 > 360)
            {
                bearing1 = bearing1 - 360;
            }

            // Example: a bearing of 30 with heading 350 gives -320, which wraps to 40.
            double bearing2 = bearing1 - direction;

            if (bearing2 < 0)
            {
                bearing2 = bearing2 + 360;
            }
            if (bearing2 > 360)
            {
                bearing2 = bearing2 - 360;
            }

            Angle = bearing2;
        }

        private List<JobStopItem> m_jobs = new List<JobStopItem>();
        /// <summary>
        /// Returns the live list, so callers add and remove stops directly. SelectedJobIndex is not
        /// re-clamped when the list changes.
        /// </summary>
        public List<JobStopItem> Jobs
        {
            get
            {
                return m_jobs;
            }
        }

        /// <summary>
        /// Passes null as the lifted bin, and dStopsRow.FindFirstMatchedBin decides what counts as
        /// a match.
        /// </summary>
        public JobStopItem GetFirstUncompletedJob()
        {
            return GetFirstUncompletedJob(null);
        }

        /// <summary>
        /// Returns the first stop in list order whose job is not finished and has a bin matching
        /// the lift, or null.
        /// </summary>
        public JobStopItem GetFirstUncompletedJob(BinCollecting.BinLiftData liftedBin)
        {
            foreach (JobStopItem stop in m_jobs)
            {
                dStopsRow dr = stop.Data;

                if (!dr.JobFinished)
                {
                    //Job is not completed
                    if (dr.FindFirstMatchedBin(liftedBin) != null)
                    {
                        return stop;
                    }
                }
            }

            return null;
        }

        public BinCollecting.BinItem GetFirstMatchedBinItem(BinCollecting.BinLiftData liftedBin)
        {
            foreach (JobStopItem stop in m_jobs)
            {
                dStopsRow dr = stop.Data;

                // When CompleteJobOnFirstLift is on, a job marked completed with fewer containers
                // serviced than required (e.g. 1 of 3) still accepts lifts.
                if (!dr.JobFinished
                    || (GenLib.Config.Vars.CompleteJobOnFirstLift
                     && dr.JobCompleted
                     && dr.ContainersServiced < dr.ContainersToService))
                {
                    //Job is not completed
                    BinCollecting.BinItem bi = dr.FindFirstMatchedBin(liftedBin);

                    if (bi != null)
                    {
                        return bi;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the index lies outside the list, which is always the case while Jobs
        /// is empty.
        /// </summary>
        public JobStopItem SelectedJob
        {
            get
            {
                if (m_selectedJobIndex >= 0 && m_selectedJobIndex <= m_jobs.Count - 1)
                {
                    return m_jobs[m_selectedJobIndex];
                }
                else
                {
                    return null;
                }

            }
        }

        private int m_selectedJobIndex = 0;
        public int SelectedJobIndex
        {
            get
            {
                return m_selectedJobIndex;
            }

            // Clamps the value into 0..Count-1: with 3 jobs, -2 becomes 0 and 7 becomes 2. With no
            // jobs the second clamp leaves -1.
            set
            {
                m_selectedJobIndex = value;

                if (m_selectedJobIndex < 0)
                {
                    m_selectedJobIndex = 0;
                }

                if (m_selectedJobIndex > m_jobs.Count - 1)
                {
                    m_selectedJobIndex = m_jobs.Count - 1;
                }

                // Fires on every set, even when the value is unchanged, and passes null as the
                // EventArgs.
                if (SelectedJobIndexChanged != null)
                {
                    SelectedJobIndexChanged(this, null);
                }
            }
        }

        public event EventHandler SelectedJobIndexChanged;

        public override string ToString()
        {
            // The "Bin" value shown is TotalJobCount.
            return string.Format("Building [Address:{0}, Lat={1}, Long={2}, Bin={3}, Failed={4}, Completed={5}]",
                Address, Latitude, Longitude, TotalJobCount, FailedJobCount, CompletedJobCount);
        }
    }
}
