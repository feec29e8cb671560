/*
 * Turns a job stop row into a "job" request on the background queue, then logs the new status,
 * reports it as a tracked event and asks the GPS thread to fire now. BUpdate sends status with
 * note, failure, signature, payment and docket data. RUpdate sends status with driver comment,
 * failure and bin count reason, plus bin counts and weights taken either from RFID lift records or
 * from manual figures.
 */
using System;
using System.Collections;
using GenLib.Utils;
using static GenLib.Config;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
	// rqStops
	//
	public class rqStops
	{
		private static readonly string LogSource = "rqStops";

		#region BUpdate
		// ---------------------------------------------------------------------
		// rqStops.BUpdate
		//
		// Background update jobStatus, signature, payCode, payRef
		// ---------------------------------------------------------------------
        public static bool BUpdate(dStopsRow job, ref string psError) {
            // Both code/text pairs are reduced so only one side goes out: a "__CUSTOM" code sends
            // its free text with an empty code, any other code sends the code with empty text.
            // As in RUpdate, copies are reduced, so the row keeps "__CUSTOM" and both texts.
            Hashtable ht = new Hashtable();
            ht["JobNo"] = job.JobNumber;
            ht["Stat"] = job.JobStatus;

			string noteCodeValue=job.BJobNoteCode;
			string noteTextValue=job.BJobNoteText;
			if(noteCodeValue=="__CUSTOM")
			{
				noteCodeValue="";
			}
			else
			{
				noteTextValue="";
			}
			ht["JNCd"]=noteCodeValue;
			ht["JNTxt"]=noteTextValue;

			string failureCodeValue=job.FailureCode;
			string failureTextValue=job.FailureText;
			if(failureCodeValue=="__CUSTOM")
			{
				failureCodeValue="";
			}
			else
			{
				failureTextValue="";
			}
			ht["FailCd"]=failureCodeValue;
			ht["FailTxt"]=failureTextValue;

			ht["Sign"] = job.Signature;
			ht["PayMd"] = job.PayMethod;
			ht["PayAm"] = job.PayAmount;
			ht["PayRf"] = job.PayRef;
            ht["DrvDocketNum"] = job.DriverDocketNum;

            GenLib.Threads.tQueue.AddRequest("job", ht, "gps");
            TrackEvent(job);
			// Set after queuing, so the request is already queued when the GPS thread is asked to
			// fire.
			GenLib.Threads.tThreads.GPSThread.FireNow=true;
			return(true);
		}
		#endregion

		#region RUpdate
		// ---------------------------------------------------------------------
		// rqStops.RUpdate
		//
		// Runs an update for a job, now has extra fields for the custom comment description 
		// and custom rejection description, if this field is empty then it is a code
		// list item.
		// ---------------------------------------------------------------------
        public static bool RUpdate(dStopsRow pdStop, ref string psError) {
            Hashtable ht = new Hashtable();
            ht["JobNo"] = pdStop.JobNumber;
            ht["Stat"] = pdStop.JobStatus;

            // All three pairs are reduced as in BUpdate: "__CUSTOM" sends the free text with an
            // empty code, any other code sends the code with empty text, and the row keeps both.
            string driverCodeValue = pdStop.DriverCommentCode;
            string driverCommentValue = pdStop.DriverCommentText;
            if (driverCodeValue == "__CUSTOM") {
                driverCodeValue = "";
            } else {
                driverCommentValue = "";
            }
            ht["DrvCd"] = driverCodeValue;
            ht["DrvTxt"] = driverCommentValue;

            string failureCodeValue = pdStop.FailureCode;
            string failureTextValue = pdStop.FailureText;
            if (failureCodeValue == "__CUSTOM") {
                failureCodeValue = "";
            } else {
                failureTextValue = "";
            }
            ht["FailCd"] = failureCodeValue;
            ht["FailTxt"] = failureTextValue;

			string rsCodeValue=pdStop.BinCountCode;
			string rsTextValue=pdStop.BinCountText;
			if(rsCodeValue=="__CUSTOM")
			{
				rsCodeValue="";
			}
			else
			{
				rsTextValue="";
			}
			ht["RsCd"] = rsCodeValue;
			ht["RsTxt"] = rsTextValue;

			ht["Dock"] = pdStop.DocketNumber;

            // RFID data is sent only when RFID is enabled and the stop was not switched to a
            // manual bin count.
            if (Vars.RfidEnabled && !pdStop.UseManualBinCount)
            {
                System.Collections.Generic.List<string> binIds = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> binWeights = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> hoppers = new System.Collections.Generic.List<string>();

                for (int i = 0; i < pdStop.Bins.Count; i++)
                {
                    AppData.BinCollecting.BinItem binItem = pdStop.Bins[i];

                    // Only lifted bins go out, so bins that were not lifted leave no entry.
                    if (binItem.Lifted)
                    {
                        if (binItem.RfidTagDetected)
                        {
                            binIds.Add(Convert.ToString(binItem.BinID));
                        }
                        else
                        {
                            // An untagged lift still adds an empty id, which keeps the id, weight
                            // and hopper lists aligned by position.
                            binIds.Add(String.Empty);
                        }

                        // Invariant culture keeps the decimal point a dot, so it can't clash with
                        // the comma separator.
                        binWeights.Add(Convert.ToString(binItem.WeightInKg, System.Globalization.CultureInfo.InvariantCulture));
                        hoppers.Add(Convert.ToString(binItem.HopperNum));
                    }
                }

                // Example: tagged bin 101 lifted at 12.5 kg in hopper 1 and an untagged bin at 8
                // kg in hopper 2 give Bar "101|", Wt "12.5,8", Hopper "1,2" and BQty 2.
                ht["Bar"] = String.Join("|", binIds.ToArray());
                ht["Wt"] = String.Join(",", binWeights.ToArray());
                ht["Hopper"] = String.Join(",", hoppers.ToArray());
                ht["BQty"] = binIds.Count;
            }
            else
            {
                // The manual path sends ContainersServiced as text and the raw Weight column, with
                // no Bar or Hopper.
                ht["BQty"] = pdStop.ContainersServiced.ToString();
                ht["Wt"] = pdStop.DataRow[dStops.Fields.Weight.ToString()].ToString();
            }

            ht["BinProp"] = pdStop.BinPropCode;

            //-- Get the last index of tip rows
            pdStop.TipIdx = AppVars.dataTip.DataTable.Rows.Count.ToString();

            // add time
            pdStop.JobTime = DateTime.UtcNow;
            // JobTime is stored on the row and also sent as Time, so both carry the same UTC
            // moment.
            ht["Time"] = General.ToProgressDateTime(pdStop.JobTime);
            GenLib.Threads.tQueue.AddRequest("job", ht, "gps");
            TrackEvent(pdStop);
			GenLib.Threads.tThreads.GPSThread.FireNow=true;
			return(true);
		}
		#endregion

        /// <summary>
        /// Logs the status change, then reports "C" as completed, "F" as failed and any other
        /// status by its code.
        /// </summary>
        private static void TrackEvent(dStopsRow job) {
            Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Job {0} status is now: {1}.", job.JobNumber, job.JobStatus));

            if (job.JobStatus == "C") {
                CrashReporter.TrackEvent("Job Completed");
            } else if (job.JobStatus == "F") {
                CrashReporter.TrackEvent("Job Failed");
            } else {
                CrashReporter.TrackEvent(string.Format("Job Status {0}", job.JobStatus));
            }
        }
	}
}
