/*
 * Holds one booking row stored in SQLite, with helpers for its booking number and its scheduled
 * weight check. A booking number joins TransNum and TransSeqNum with a dot, and
 * GetTransNumsFromBookingNum splits it back. The scheduled weight, its unit and a percentage
 * tolerance feed ScheduledWeightIsValid, ScheduledWeight and the warning and text helpers. A
 * negative tolerance means none is set.
 */
using System;
using GenLib.Utils;
using GenLib.Periphery.Scale;
using Newtonsoft.Json;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable]
    class Booking
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }

        public int TransNum { get; set; }

        public int TransSeqNum { get; set; }

        /// <summary>
        /// For example, TransNum 1234 and TransSeqNum 2 give "1234.2".
        /// </summary>
        public string BookingNum { get { return string.Format("{0}.{1}", TransNum, TransSeqNum); } }

        /// <summary>
        /// "1234.2" yields 1234 and 2, while "1234" or "1.2.3" fail with both outputs left at -1.
        /// If the first part fails to parse, the second is not tried, but the part that failed is
        /// set to 0 by int.TryParse.
        /// </summary>
        public static bool GetTransNumsFromBookingNum(string bookingNum, out int transNum, out int transSeqNum)
        {
            transNum = transSeqNum = -1;
            if (string.IsNullOrEmpty(bookingNum)) return false;
            var vals = bookingNum.Split(new char[] { '.' });
            return vals.Length != 2 ? false : int.TryParse(vals[0], out transNum) && int.TryParse(vals[1], out transSeqNum);
        }

        public string TransStatus { get; set; }

        public DateTime? TransDate { get; set; }

        public string TruckNumber { get; set; }

        public decimal CustomerNumber { get; set; }

        public string CustomerName { get; set; }

        public string CustomerAddress { get; set; }
        
        public string ServCity { get; set; }
       
        public string ServState { get; set; }
        
        public string ServCountry { get; set; }
        
        public string ServZipCode { get; set; }
        
        public string ContainerType { get; set; }
        
        public string WasteType { get; set; }
        
        public string PurchaseOrderNum { get; set; }
        
        public bool PurchaseOrderRequired { get; set; }

        public string ServiceCode { get; set; }

        public string ServiceType { get; set; }

        public TicketServiceFunction ServiceFunction { get; set; }

        public bool GeneratedFromLandfillTicket { get; set; }
        
        public string TipFee { get; set; }
        
        public string TicketNum { get; set; }
        
        public decimal Weight { get; set; }
        
        public string WeightUom { get; set; }

        public string RemovedBinIDs { get; set; }
        
        public string SiteNumber { get; set; }

        /// <summary>
        /// Needs a unit that WeightData recognises, a positive amount and a tolerance of zero or
        /// more, so the default tolerance of -1 keeps this false.
        /// </summary>
        public bool ScheduledWeightIsValid
        {
            get
            {
                UnitOfMessure uom = default(UnitOfMessure);
                return WeightData.TryParseUnitOfMeasurement(WeightUom, out uom)
                    && ScheduledWeightAmount > 0 && ScheduledWeightTolerance >= 0;
            }
        }

        public float ScheduledWeightTolerance { get; set; } = -1;

        /// <summary>
        /// A tolerance of -1 gives an empty string, 0 gives "(Exact)" and 2.5 gives "(± 2.5%)".
        /// </summary>
        public static string GetScheduledWeightToleranceText(float tolerance)
        {
            string text = string.Empty;
            if (tolerance < 0) return text;
            if (tolerance == 0)
                text += string.Format("(Exact)");
            else if (tolerance > 0)
                text += string.Format("(± {0:N1}%)", tolerance);
            return text;
        }

        /// <summary>
        /// Converts the actual weight to the scheduled unit and takes the difference as a
        /// percentage of the scheduled amount. With scheduled 10 t, actual 10.6 t and tolerance 5,
        /// diff is 6, so the message reports 6.0% more and the result is true. A zero tolerance
        /// warns only when the weight is over. A positive tolerance sets a message for any
        /// difference, even when the result is false.
        /// </summary>
        public static bool GetScheduledWeightWarning(WeightData actual, WeightData scheduled, float tolerance, out string message)
        {
            bool warn = false;
            message = string.Empty;
            // With no tolerance or no scheduled amount there is nothing to check, and the zero
            // test also keeps the division below from dividing by zero.
            if (tolerance < 0 || scheduled.Amount == 0) return false;

            var actualInScheduledUnit = actual.ConvertTo(scheduled.Unit);
            var diff = (actualInScheduledUnit.Amount - scheduled.Amount) / scheduled.Amount * 100;
            if (tolerance == 0)
            {
                if (diff > 0)
                {
                    message = "Net weight is over exact tolerance.";
                    warn = true;
                }
            }
            else if (tolerance > 0)
            {
                if (diff > 0)
                    message = string.Format("Net weight is {0:N1}% more than scheduled.", Math.Abs(diff));
                else if (diff < 0)
                    message = string.Format("Net weight is {0:N1}% less than scheduled.", Math.Abs(diff));
                warn = Math.Abs(diff) > tolerance;
            }
            return warn;
        }

        /// <summary>
        /// Not a table column. It is rebuilt from ScheduledWeightAmount and WeightUom, and gives
        /// WeightData.Zero when the unit does not parse or the amount is not positive. Unlike
        /// ScheduledWeightIsValid, it ignores the tolerance.
        /// </summary>
        [Ignore]
        public WeightData ScheduledWeight
        {
            get
            {
                UnitOfMessure uom = default(UnitOfMessure);
                if (WeightData.TryParseUnitOfMeasurement(WeightUom, out uom) && ScheduledWeightAmount > 0)
                {
                    return new WeightData(ScheduledWeightAmount, uom);
                }
                else
                {
                    return WeightData.Zero;
                }
            }
        }
        
        public float ScheduledWeightAmount { get; set; }

        public DateTime? LastUpdatedTime { get; set; }
    }
}
