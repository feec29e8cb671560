/*
 * Handles tipping records. Delete only queues a "dtip" request for a job number. Save runs a
 * site-specific check, parses the weights and checks them, rejects duplicate docket numbers, then
 * writes the record into the local tip table and queues a "tip" request with the same values.
 * Every failed check returns false with psError set before the table is touched.
 */
using System;
using System.Collections;
using GenLib.Utils;
using static GenLib.Config;
using GenLib.Threads;
using System.Data;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
	public class rqTip
	{
		// Delete tipping record
		public static bool Delete(string psJobNumber)
		{
			Hashtable ht=new Hashtable();
			ht["JobNo"]=psJobNumber;
			GenLib.Threads.tQueue.AddRequest("dtip", ht);
			return(true);
		}

		// Save tipping record
		public static bool Save(
			string psVendor, string psWTUOM, string psWeightIn, string psWeightOut, 
			string psNetWeight, string psDocketNo, string psJobNumber, string psOdometer, string psTime, ref string psError)
		{
			bool success = false;

			// Site-Specific Tip Weight Validation.
			if (Vars.SiteName == "Lantatix")
			{
				success = RMSLib.Sites.Lantatix.rqTip_Save(psVendor, psWTUOM, psWeightIn, psWeightOut, psNetWeight, psDocketNo, psJobNumber, psOdometer, ref psError);
			}
			else
			{
				success = RMSLib.Sites.Default.rqTip_Save(psVendor, psWTUOM, psWeightIn, psWeightOut, psNetWeight, psDocketNo, psJobNumber, psOdometer, ref psError);
			}

			// When the site check fails, the error that check put in psError is returned and
			// nothing is stored or queued.
			if (!success)
			{
				return false;
			}


			if (psOdometer==null || psOdometer=="")
			{
				psOdometer="0";
			}
			// psWTUOM holds waste type and unit joined by a comma: "GW,t" gives type "GW" and unit
			// "t", and with no comma the unit is empty.
			string[] sa = psWTUOM.Split(new char[] {','});
			string wt=sa[0];
			string uom="";
			if (sa.Length>1)
			{
				uom=sa[1];
			}
			float weightIn=0;
			float weightOut=0;
			float netWeight=0;
			if (psNetWeight!="")
			{
				if (General.IsDecimal(psNetWeight)) // error checking.
				{
					netWeight=float.Parse(psNetWeight);
				}
				else
				{
					psError="Invalid net weight entered";
					return(false);
				}
			}
			// If weight in or out is given, net weight is recomputed as in minus out, with a
			// missing side counting as 0, and it replaces any entered net: 12.5 in and 4.25 out
			// give "8.25".
			if (psWeightIn!="" || psWeightOut!="")
			{
				if (psWeightIn!="")
				{
					if (General.IsDecimal(psWeightIn))
					{
						weightIn=float.Parse(psWeightIn);
					}
					else
					{
						psError="Invalid weight in value";
						return(false);
					}
				}
				if (psWeightOut!="")
				{
					if (General.IsDecimal(psWeightOut))
					{
						weightOut=float.Parse(psWeightOut);
					}
					else
					{
						psError="Invalid weight out value";
						return(false);
					}
				}
				netWeight=weightIn-weightOut;
				if (netWeight<0)
				{
					psError="Weight in must be greater than weight out";
					return(false);
				}
				psNetWeight= string.Format("{0:0.00}", netWeight);
			}

			// update the row.
			DataRow dr=null;
			bool insert=false;
			// An empty job number skips the lookup and always inserts a new row; otherwise the row
			// for that job is updated in place.
			if (psJobNumber!="")
			{
				dr=General.DataTableSearch(AppVars.dataTip.DataTable, dTip.Fields.JobNumber.ToString(), psJobNumber);
			}
			if (dr==null)
			{
				insert=true;
				dr=AppVars.dataTip.DataTable.NewRow();
			}

            //check for duplicated Docket No
            if (Vars.TipDocketNumDuplicatedCheckEnabled && !string.IsNullOrEmpty(psDocketNo))
            {
                // A docket number already used at the same vendor for another job is rejected. The
                // same job reusing its own docket, or another vendor using the number, passes.
                DataRow drCheck = General.DataTableSearch(AppVars.dataTip.DataTable, dTip.Fields.DocketNumber.ToString(), psDocketNo);

                if (drCheck != null)
                {
                    if (Equals(drCheck[dTip.Fields.VendorId.ToString()], psVendor))
                    {
                        if (!Equals(drCheck[dTip.Fields.JobNumber.ToString()], psJobNumber))
                        {
                            psError = string.Format("Tip Docket No: \"{0}\" for tipsite \"{1}\" is already created for booking number {2}.",
                                drCheck[dTip.Fields.DocketNumber.ToString()],
                                drCheck[dTip.Fields.VendorId.ToString()],
                                drCheck[dTip.Fields.JobNumber.ToString()]);


                            return false;
                        }
                    }
                }
            }

			// Weight in and out are stored as entered text, while net weight holds the two-decimal
			// value whenever in or out was given.
			dr[dTip.Fields.Time.ToString()]=psTime;
			dr[dTip.Fields.VendorId.ToString()]=psVendor;
			dr[dTip.Fields.WasteType.ToString()]=wt;
			dr[dTip.Fields.WeightIn.ToString()]=psWeightIn;
			dr[dTip.Fields.WeightOut.ToString()]=psWeightOut;
			dr[dTip.Fields.NetWeight.ToString()]=psNetWeight;
			dr[dTip.Fields.DocketNumber.ToString()]=psDocketNo;
			dr[dTip.Fields.UOM.ToString()]=uom;
			dr[dTip.Fields.JobNumber.ToString()]=psJobNumber;
			dr[dTip.Fields.Odometer.ToString()]=psOdometer;
			Hashtable ht=new Hashtable();
			ht["Time"]=psTime;
			ht["VendId"]=psVendor;
			ht["WstTp"]=wt;
			ht["WghtIn"]=psWeightIn;
			ht["WghtOut"]=psWeightOut;
			ht["NetW"]=psNetWeight;
			ht["DockNo"]=psDocketNo;
			ht["UOM"]=uom;
			ht["JobNo"]=psJobNumber;
			ht["Odom"]=psOdometer;

			// A new row is added to the table, and for an existing row AcceptChanges commits the
			// edits made above.
			if (insert)
			{
				AppVars.dataTip.DataTable.Rows.Add(dr);
			}
			else
			{
				AppVars.dataTip.DataTable.AcceptChanges();
			}

            // The same values are queued as a "tip" request only after the table has been updated.
            GenLib.Threads.tQueue.AddRequest("tip", ht, "gps");
            GenLib.Utils.CrashReporter.TrackEvent("Tipping record added");
			GenLib.Threads.tThreads.GPSThread.FireNow=true;
            

			return(true);
		}
	}
}
