/*
 * Keeps the list of bins on the truck in a local table keyed by a unique serial, where a bin is
 * marked on or off rather than deleted. BinOn and BinOff commit each change at once and raise the
 * lists-changed event. FindBinType looks up a bin's type, and Serials copies the bins currently on
 * board into a separate two-column table.
 */
using System.Data;
using GenLib.Utils;

namespace RMSLib.AppData
{
    public class dBinsOnBoard : _base
    {
        #region "Tables In"
        public enum Fields
        {
            Serial,
            BinType,
            IsOnBoard,
        }
        /// <summary>
        /// Column names of the table that Serials returns.
        /// </summary>
        public struct Bins
        {
            public const string Serial = "serial";
            public const string BinType = "bin-type";
        }
        #endregion


        public dBinsOnBoard()
            : base()
        {
            TableIn = "bins_on_board";
            TableLocal = "bins_on_board";
            // A second row with the same serial fails to add, which is why BinOn updates an
            // existing row instead of adding one.
            DataTable.Columns[Fields.Serial.ToString()].Unique = true;
        }

        public override string FieldName(int piNum)
        {
            return ((Fields)piNum).ToString();
        }

        public DataTable Serials()
        {
            DataTable dt = new DataTable("serials");
            dt.Columns.Add("serial");
            dt.Columns.Add("bin-type");

            // The flag is compared as text, so only rows holding exactly "True" are copied.
            DataRow[] drs = DataTable.Select(Fields.IsOnBoard.ToString() + "='" + true.ToString() + "'");
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dr = dt.NewRow();
                dr["serial"] = drs[i][dBinsOnBoard.Fields.Serial.ToString()];
                dr["bin-type"] = drs[i][dBinsOnBoard.Fields.BinType.ToString()];
                dt.Rows.Add(dr);
            }


            dt.AcceptChanges();
            return dt;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so the serial stays one literal in the Select filter, e.g. O'B
            // becomes Serial='O''B'.
            return value == null ? value : value.Replace("'", "''");
        }

        public void BinOn(string serial, string bin_type)
        {
            DataRow[] drs = DataTable.Select(Fields.Serial.ToString() + "='" + EscapeFilterValue(serial) + "'");
            if (drs == null || drs.Length == 0)
            {
                DataRow dr = DataTable.NewRow();
                dr[Fields.Serial.ToString()] = serial;
                dr[Fields.BinType.ToString()] = bin_type;
                dr[Fields.IsOnBoard.ToString()] = true.ToString();
                DataTable.Rows.Add(dr);
            }
            else
            {
                // An existing bin keeps the type it was first stored with; bin_type is used only
                // for new rows.
                drs[0][Fields.IsOnBoard.ToString()] = true.ToString();
            }
            DataTable.AcceptChanges();
            RMSLib.App.aEvents.ListsChanged();
        }
        public void BinOff(string serial)
        {
            DataRow[] drs = DataTable.Select(Fields.Serial.ToString() + "='" + EscapeFilterValue(serial) + "'");
            if (!(drs == null || drs.Length == 0))
            {
                drs[0][Fields.IsOnBoard.ToString()] = false.ToString();
                DataTable.AcceptChanges();
                RMSLib.App.aEvents.ListsChanged();
            }
        }

        public string FindBinType(string serial)
        {
            DataRow[] drs = DataTable.Select(Fields.Serial.ToString() + "='" + EscapeFilterValue(serial) + "'");
            if (!(drs == null || drs.Length == 0))
            {
                return drs[0][Fields.BinType.ToString()].ToString();
            }
            // An unknown serial yields an empty string rather than null.
            return "";
        }

    }
}
