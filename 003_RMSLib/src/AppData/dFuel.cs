/*
 * Describes the local fuel-entry table: the Fields enum names its columns and gives FieldName its
 * index-to-name mapping, while FieldOut holds the short names for the outgoing fields.
 */
using System;
using System.Data;
using GenLib.Utils;

namespace RMSLib.AppData
{
    public class dFuel : _base
    {
        #region "Tables Out"
        /// <summary>
        /// Includes RouteNo and JobType, which have no column in the local table.
        /// </summary>
        public struct FieldOut
        {
            public const string Location = "Loc";
            public const string RouteNo = "RteNo";
            public const string Odometer = "Odom";
            public const string Cost = "Cost";
            public const string Receipt = "Rec";
            public const string Litres = "Ltr";
            public const string DateTime = "DT";
            public const string JobType = "JT";
            public const string JobNo = "JobNo";
            public const string Time = "Time";
        }

        #endregion


        #region "Tables In"
        public enum Fields
        {
            Location,
            Odometer,
            Cost,
            Receipt,
            Litres,
            DateTime,
            JobNo,
            Time,
        }
        #endregion

        public dFuel()
        {
            TableIn = "fuel";
            TableLocal = "fuel";
            // Each job number may appear in only one fuel entry; adding a second row with the same
            // JobNo throws.
            DataTable.Columns[dFuel.Fields.JobNo.ToString()].Unique = true;
        }

        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }
    }
}
