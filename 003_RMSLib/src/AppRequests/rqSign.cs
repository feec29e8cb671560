using GenLib.Utils;
using static GenLib.Config;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
	// rqSign
	//
	public class rqSign
	{
		// Save - signature in the job stops dataset
		public static bool Save(string psSigData, ref string psError)
		{
			// Only the local dataset is changed; nothing is queued here. AcceptChanges commits
			// every pending change in the stops table, not just this row.
			AppVars.CurrentStop.Signature=psSigData;
			AppVars.dataStops.DataTable.AcceptChanges();
			return(true);
		}
	}
}
