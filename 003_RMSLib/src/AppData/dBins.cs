using System.Data;
using GenLib.Utils;
using static GenLib.Config;

namespace RMSLib.AppData
{
	// dsBins
	//
	public class dBins: _base
	{
		// ---------------------------------------------------------------------
		public dBins()
		{
			TableIn="bins";
			TableLocal="bins";
		}
		#region FieldName
		// ---------------------------------------------------------------------
		// _base.FieldName
		public override string FieldName(int piNum)
		{
			return(((Fields)piNum).ToString());
		}
		#endregion
		
		#region BOB

		private DataTable _dtBOBLocations;

		#region BOBFields
		public struct BOBFields
		{
			public const string LocationCode = "code";
			public const string Description = "text";
		}
		#endregion

		// ---------------------------------------------------------------------
		// dBins.BOBCounter
		public int BOBCounter 
		{
			get 
			{
				// This is not a count of bin-on rows: each on adds 1 and every other row subtracts
				// 1, giving on minus off. The comparison is against bool.ToString(), so the column
				// must hold "True".
				int iCnt = 0;

				foreach (DataRow dr in this.DataTable.Rows)
				{
					if (dr[dBins.Fields.BinOnAction.ToString()].ToString() == true.ToString())
					{
						iCnt++;
					}
					else
					{
						iCnt--;
					}
				}
				return(iCnt);
			}
		}

		// ---------------------------------------------------------------------
		// dBins.BOBLocations
		
		// (code, text)
		//	(C, "<Customer's Site>")
		//  ("", "-- DEPOTS --"
		//  (Txxx, "<Depot>") -- T preceeding depot code xxx
		//  ("", "-- TIPS --")
		//	(Tyyy, "<Tip>"    -- T preceeding tip code yyy
		//
		//	YYY these codes in the Depots, Tip, RfidTag dataset are loaded from the RMS webservice
		//  so depots and tips that have not been synced to a plant will not be avaiable.
		//	The rfid tags are alos dynamically loaded from the webservice its a bit more complex
		//  but at the moment only the plant location gets the loaded tags assigned to it.
		//	See the code in starctlbinlist

		public DataTable BOBLocations
		{
			get
			{
				// Built once and cached. Call ResetBOBLocations after the depot or tip lists
				// reload, otherwise stale entries remain.
				if (_dtBOBLocations == null)
				{
					// note : setting locations id to T for depot and tip, because this needs to be sent to the the 
					//			the bob table on webservice with locations link to depot and tip digits. This also
					//			matches the bob column in the Cydelios rmsdr pivot table and the rest of the
					//			friend of RMS application if specified.

					_dtBOBLocations = new DataTable();
					_dtBOBLocations.Columns.Add("code");
					_dtBOBLocations.Columns.Add("text");


					_dtBOBLocations.Rows.Add(new object[] { "C", "<Customer's Site>" });

					// tipsite table
					// (code, text)
					// (T, --TIPS--)
					// (digit, TipName)

					if ( dStaticList.DataSet.Tables["depot"] != null 
							&& dStaticList.DataSet.Tables["depot"].Rows != null)
					{
						
						// Header rows have an empty code, so a selection with an empty code is a
						// header, not a location.
						_dtBOBLocations.Rows.Add(new object[] { "", "-- DEPOTS --" });

						foreach (DataRow drDepot in dStaticList.DataSet.Tables["depot"].Rows)
						{
							_dtBOBLocations.Rows.Add(new object[] { "T" + drDepot["depot-code"].ToString(), drDepot["depot-name"] });
						}
					}

					if ( AppVars.dataTipLocations.DataTable != null
					     && AppVars.dataTipLocations.DataTable.Rows != null)
					{
						_dtBOBLocations.Rows.Add(new object[] { "", "-- TIPS --" });

						foreach (DataRow drTip in AppVars.dataTipLocations.DataTable.Rows)
						{
							// Tips use the vendor number after the "T" prefix, the same prefix as
							// depots, so a depot code and a vendor number that are equal give
							// identical codes.
							_dtBOBLocations.Rows.Add(new object[] { "T" + drTip[dTipLocations.Fields.VendorNumber.ToString()], drTip[dTipLocations.Fields.Description.ToString()] });
						}
					}
				}

				return (_dtBOBLocations);
			}		
		}


		// ---------------------------------------------------------------------
		// dBins.JobBinMoves
		//  pJobNumber - job number
		//	pBinOns - out variable - count of bins on action 
		//	pBinOffs - out variabe - count of bin off action
		// function counts the number of bin ons and offs for a specified job
		// poorly writen cause of string replacement but it will do, is used in a report

		public void JobBinMoves(string pJobNumber, ref int pBinOns, ref int pBinOffs)
		{
			// The counts are added to the caller's values, not reset, so callers must pass zeros.
			// Only customer-site ("C") moves are counted.
			foreach (DataRow dr in this.DataTable.Rows)
			{
				dBinsRow bRow = new dBinsRow(dr);
				if (bRow.JobNumber == pJobNumber && bRow.LocationType == "C")
				{
					if (bRow.BinOnAction)
					{
						pBinOns += 1;
					}
					else
					{
						pBinOffs += 1;
					}
				}
				
			}
		}



		public void ResetBOBLocations()
		{
			this._dtBOBLocations = null;
		}

		#endregion



		#region Enumerations
		// ---------------------------------------------------------------------
		public struct FieldOut
		{
			public const string JobNumber="JobNo";
			public const string LocationId="LocId";
			public const string LocationType="LocTp";
			public const string SerialNumber="SerNo";
			public const string BinType="BinTp";
			public const string BinOnAction="BOn";
		}

		/// <summary>
		/// The order must match the column order of the bins table, because FieldName maps column
		/// index to enum name.
		/// </summary>
		public enum Fields: int
		{
            JobNumber = 0,
            LocationId = 1,
            LocationType,
            SerialNumber,
            BinType,
            BinOnAction,
			IsEmpty
		}
		#endregion
	}
}
