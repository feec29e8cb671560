/*
 * Queues a "jobc" request holding only the stop's job number and the current UTC time; it always
 * returns true and leaves psError unchanged.
 */
using System;
using System.Collections;
using GenLib.Utils;
using static GenLib.Config;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
	// rqStopCorrection
	//
	public class rqStopCorrection
	{
		// Correct
		public static bool Correct(dStopsRow pdsr, ref string psError)
		{
			Hashtable ht=new Hashtable();
			ht["JobNo"]=pdsr.JobNumber;
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);
			GenLib.Threads.tQueue.AddRequest("jobc", ht);
			return(true);
		}
	}
}
