/*
 * Wraps one DataRow of the bins table and exposes its columns as typed properties, reading and
 * writing every value as text through a private indexer. Booleans are kept as the strings produced
 * by bool.ToString(), so a value set here reads back the same way, while any other stored text
 * counts as false.
 */
using System.Data;

namespace RMSLib.AppData
{
    public class dBinsRow
    {
        /// <summary>
        /// The row is held by reference, so edits made through these properties go straight into
        /// its table.
        /// </summary>
        public DataRow DataRow;

        public dBinsRow(DataRow pdr)
        {
            DataRow = pdr;
        }

        /// <summary>
        /// The column name is whatever ToString() returns for the key, so the dBins.Fields entries
        /// supply the names; a DBNull value reads back as an empty string.
        /// </summary>
        private string this[object index]
        {
            get
            {
                return DataRow[index.ToString()].ToString();
            }
            set
            {
                DataRow[index.ToString()] = value.ToString();

            }

        }

        public string JobNumber
        {
            get
            {
                return this[dBins.Fields.JobNumber];
            }
            set
            {
                this[dBins.Fields.JobNumber] = value;
            }
        }

        public string LocationId
        {
            get
            {
                return this[dBins.Fields.LocationId];
            }
            set
            {
                this[dBins.Fields.LocationId] = value;
            }
        }

        public string LocationType
        {
            get
            {
                return this[dBins.Fields.LocationType];
            }
            set
            {
                this[dBins.Fields.LocationType] = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this[dBins.Fields.SerialNumber];
            }
            set
            {
                this[dBins.Fields.SerialNumber] = value;
            }
        }

        public string BinType
        {
            get
            {
                return this[dBins.Fields.BinType];
            }
            set
            {
                this[dBins.Fields.BinType] = value;
            }
        }

        public bool BinOnAction
        {
            get
            {
                // Only the exact text "True" gives true; an empty, null or differently cased value
                // reads as false.
                return this[dBins.Fields.BinOnAction] == true.ToString();
            }
            set
            {
                this[dBins.Fields.BinOnAction] = value.ToString();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this[dBins.Fields.IsEmpty] == true.ToString();
            }
            set
            {
                this[dBins.Fields.IsEmpty] = value.ToString();
            }
        }
    }
}
