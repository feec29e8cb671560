/*
 * Maps rows from an incoming table into a local DataTable using two hashtables keyed by integer
 * field number. FieldIn holds the source column names and FieldLocal holds the local column names.
 * The first read of either hashtable runs the field setup once, and that setup fills FieldLocal
 * from FieldName until FieldName returns the plain number. The local table is built lazily from
 * FieldLocal as string columns. Rows are imported one at a time or in bulk, and the JobImported
 * and DataLoaded events report the results.
 */
using System;
using System.Data;
using System.Collections;

using GenLib.Utils;

namespace RMSLib.AppData
{
	public class _base
	{
		public string TableIn = "";
		/// <summary>
		/// Names the local DataTable, so it must be set before DataTable is first read.
		/// </summary>
		public string TableLocal = "";

		private DataTable _dt;

		public DataTable DataTable
		{
			get
			{
				// Columns are created only once, from FieldLocal as it is at this moment. Each
				// column holds strings with a default of "", so fields that are never imported
				// read as empty strings rather than DBNull.
				if (_dt == null)
				{
					_dt = new DataTable(TableLocal);

					foreach (Object key in FieldLocal.Keys)
					{
						DataColumn dc = new DataColumn(FieldLocal[key].ToString(), typeof(System.String));
						dc.DefaultValue = "";
						_dt.Columns.Add(dc);
					}
				}
				return _dt;
			}
		}

		public Hashtable FieldIn
		{
			get
			{
				// The flag is cleared before InitFields runs. InitLocalFields writes through
				// FieldLocal, and without this order that read would start the setup again and
				// recurse without end.
				if (_bInit)
				{
					_bInit = false;
					InitFields();
				}
				return _htFieldIn;
			}
		}

		private Hashtable _htFieldIn = new Hashtable();

		public Hashtable FieldLocal
		{
			get
			{
				if (_bInit)
				{
					_bInit = false;
					InitFields();
				}
				return _htFieldLocal;
			}
		}

		private Hashtable _htFieldLocal = new Hashtable();
		private bool _bInit = true;

		public void InitFields()
		{
			InitInFields();
			InitLocalFields();
		}

		public virtual void InitInFields() { }

		/// <summary>
		/// Returning the plain number means there is no such field, and InitLocalFields stops
		/// there.
		/// </summary>
		public virtual string FieldName(int piNum) { return piNum.ToString(); }

		/// <summary>
		/// Copies every FieldIn column that exists in the source table into the local column with
		/// the same key. The keys must be boxed Int32 values, because of the cast. The new row is
		/// created but not added to the table.
		/// </summary>
		public DataRow ImportDataRow(DataRow pdr)
		{
			if (pdr == null)
				return null;

			DataTable dtImportFrom = pdr.Table;
			DataRow drReturn = DataTable.NewRow();
			foreach (Object key in FieldIn.Keys)
			{
				if (dtImportFrom.Columns.Contains(FieldIn[key].ToString()))
					drReturn[FieldLocal[(Int32)key].ToString()] = pdr[FieldIn[key].ToString()];
			}
			InitDataRow(drReturn);

			return drReturn;
		}

		public virtual void InitDataRow(DataRow pdr) { }

		public virtual void InitLocalFields()
		{
			// For example, if FieldName gives "JOB_NO" for 0, "BIN" for 1 and "2" for 2, then
			// FieldLocal gets keys 0 and 1 and the loop stops at 2.
			for (int iKey = 0; FieldName(iKey) != iKey.ToString(); iKey++)
				FieldLocal[iKey] = FieldName(iKey);
		}

		public void LoadDataRow(DataRow pdr) { LoadDataRow(pdr, true); }

		public void LoadDataRow(DataRow pdr, bool pbAccept)
		{
			// A row that breaks a table constraint is logged and skipped. Changes are accepted
			// only after a successful add.
			try // in case dr already existed within current table
			{
				DataTable.Rows.Add(ImportDataRow(pdr));
				if (pbAccept) DataTable.AcceptChanges();
			}
			catch (ConstraintException ex)
			{
				Log.Add("ERROR: " + ex.Message, "_base");
			}
		}

		/// <summary>
		/// Load Data Row that already formatted in RMS format
		/// </summary>
		/// <param name="pdr"></param>
		public void LoadImportedDataRow(DataRow pdr)
		{
			// The row must have been created from this DataTable, for example through
			// ImportDataRow. It is accepted at once, and JobImported is raised with it.
			DataTable.Rows.Add(pdr);
			DataTable.AcceptChanges();

			if (JobImported != null)
			{
				var value = new JobImportedEventArgs(pdr);
				JobImported(this, value);
			}
		}

		public event EventHandler<JobImportedEventArgs> JobImported;


		public void LoadData(DataTable pdt)
		{
			// Accepting changes once after the loop avoids a commit for each row. Rows rejected by
			// constraints are left out of the DataLoaded counts.
			BeginLoadData();
			foreach (DataRow dr in pdt.Rows)
			{
				LoadDataRow(dr, false);
			}
			DataTable.AcceptChanges();
			EndLoadData();
		}

		public event EventHandler<DataLoadedEventArgs> DataLoaded;

		private int m_rowCountAtBegin;

		public void BeginLoadData()
		{
			// For example, a table with 10 rows that loads 3 rows, one of them a duplicate,
			// reports 10 and 12.
			m_rowCountAtBegin = DataTable.Rows.Count;
		}

		public void EndLoadData()
		{
			if (DataLoaded != null)
			{
				var value = new DataLoadedEventArgs(m_rowCountAtBegin, DataTable.Rows.Count);
				DataLoaded(this, value);
			}
		}

        /// <summary>
        /// Escapes a value for a DataTable filter expression. Quotes are doubled. Square brackets,
        /// '*' and '%' are bracketed only for LIKE comparisons. For example,
        /// "O'Neil*" becomes "O''Neil[*]".
        /// </summary>
        public static string EscapeFilterValue(string value, bool valueIsForLIKEcomparison = true)
        {
            var builder = new System.Text.StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                var c = value[i];
                switch (c)
                {
                    case '[': 
                    case ']':
                        if (valueIsForLIKEcomparison)
                        {
                            builder.Append('[').Append(c).Append(']');
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        continue;

                    case '*':
                    case '%':
                        if (valueIsForLIKEcomparison)
                        {
                            builder.Append('[').Append(c).Append(']');
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        continue;

                    case '\'':
                        builder.Append("''");
                        continue;

                    default:
                        builder.Append(c);
                        continue;
                }
            }

            return builder.ToString();
        }

        public static bool GetBoolean(object value)
        {
            return GetBoolean(value, false);
        }

        /// <summary>
        /// DBNull gives the default value. Any other value goes to Convert.ToBoolean, which accepts
        /// true and false strings and numbers.
        /// </summary>
        public static bool GetBoolean(object value, bool defaultValue)
        {
            if (Convert.IsDBNull(value))
                return defaultValue;

            return Convert.ToBoolean(value);
        }
    }

    public class JobImportedEventArgs : EventArgs
    {
        public readonly DataRow JobData;

        internal JobImportedEventArgs(DataRow pdr)
        {
            JobData = pdr;
        }
    }

    public class DataLoadedEventArgs : EventArgs
    {
        public readonly int RowCountAtBegin;
        public readonly int RowCountAtEnd;

        internal DataLoadedEventArgs(int rowCountAtBegin, int rowCountAtEnd)
        {
            RowCountAtBegin = rowCountAtBegin;
            RowCountAtEnd = rowCountAtEnd;
        }
    }
}
