/*
 * Reports a lifted bin by queuing a binLifted request tagged "gps" with the UTC time, job number,
 * RFID and weight, then asks the GPS thread to run at once.
 */
using System.Collections;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData.BinCollecting;

namespace RMSLib.AppRequests
{
	/// <summary>
	/// Request reporting of a lifted bin
	/// </summary>
	public class rqBinLifted
	{
		/// <summary>
		/// Add the request to the upload queue
		/// </summary>
        public static bool Add(BinItem bin)
		{
            Hashtable pParms = new Hashtable();

            pParms["Time"] = General.ToProgressDateTime(System.DateTime.UtcNow);
            pParms["JobNum"] = bin.JobNumber;
            pParms["RFID"] = bin.BinID;
            // Weight in kilograms in general format, e.g. 12.5 becomes "12.5"; "0" when the bin
            // has no weight.
            pParms["WeightKg"] = bin.HasWeight ? bin.WeightInKg.ToString("G", System.Globalization.CultureInfo.InvariantCulture) : "0";

            tQueue.AddRequest("binLifted", pParms, "gps");
            
            //force the gps thread to start 
            tThreads.GPSThread.FireNow = true;


            return true;
		}
	}
}
