/*
 * Removes jobs from the run at dispatch's request. Process looks the job up and answers unknown,
 * completed or failed jobs with an error. Otherwise it removes the job at once or, when Ask is
 * "Y", copies it into a static pending table. RJobDispatcher later asks the driver to remove, keep
 * or snooze each pending job and replies to dispatch.
 */
using System.Data;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;
using RMSLib.AppRequests;

namespace RMSLib.AppResponses
{
    public class rsRemoveJob
    {
        /// <summary>
        /// Created once as an empty copy of the stops table's schema, so rows from that table
        /// import into it unchanged.
        /// </summary>
        private static DataTable _dtRemoveJobs = AppVars.dataStops.DataTable.Clone();
        private static long _lLastDisplayed = 0;
        
        public static void Process( QResponse pqr)
        {
            var xdoc = pqr.XmlData;
            string jobNo = xdoc.GetXmlAttribute("JobNo");
            // Not found gives RJ1, completed gives RJ2 and failed gives RJ3; only a job that is
            // still open can be removed.
            var row = General.DataTableSearch(AppVars.dataStops.DataTable, dStops.Fields.JobNumber.ToString(), xdoc.GetXmlAttribute("JobNo"));
            if (row == null)
            {
                rqError.Add(pqr.QueueId, jobNo, "RJ1");
            }
            else
            {
                var stop = new dStopsRow(row);
                if (stop.JobCompleted)
                {
                    rqError.Add(pqr.QueueId, stop.JobNumber, "RJ2");
                }
                else if (stop.JobFailed)
                {
                    rqError.Add(pqr.QueueId, stop.JobNumber, "RJ3");
                }
                else
                {
                    if (xdoc.GetXmlAttribute("Ask") == "Y")
                    {
                        _dtRemoveJobs.ImportRow(row);
                    }
                    else
                    {
                        rqResponse.Add(stop.JobNumber, "rjob", "A");
                        GenLib.ElvoRix.piMessage.Show("Dispatch has removed job:\r\n\r\n" + stop.BHeader(), "Job Removed");

                        AppVars.dataStops.DataTable.Rows.Remove(row);
                        AppVars.RefreshStops();
                    }
                }
            }

            tQueue.ResponseProcessed(pqr.QueueId);
        }


        /// <summary>
        /// method to prompt driver for incoming job removal.
        /// note that this method will only display 1 snoozeable message at a time. ie. to prevent continuous annoyance to drivers
        /// </summary>
        public static void RJobDispatcher()
        {
            // Same 15-second limit as JobDispatcher; there is no empty check, so every call
            // refreshes the stops and restarts the timer.
            if (_lLastDisplayed > 0 && System.Environment.TickCount - _lLastDisplayed < (1000 * 15))
                return;

            foreach (DataRow row in _dtRemoveJobs.Rows)
            {
                var stop = new dStopsRow(row);
                string response = GenLib.ElvoRix.piMessage.Prompt("Dispatch is requesting removal of job:\r\n\r\n" + stop.BHeader(), "Please confirm removal", "REMOVE", "KEEP", "SNOOZE");
                if (response == "REMOVE")
                {
                    rqResponse.Add(stop.JobNumber, "rjob", "Y");
                    // The stop is looked up again by job number, and removed only if it is still
                    // in the stops table.
                    var stopRow = General.DataTableSearch(AppVars.dataStops.DataTable, dStops.Fields.JobNumber.ToString(), stop.JobNumber);
                    if (stopRow != null)
                        AppVars.dataStops.DataTable.Rows.Remove(stopRow);
                    AppVars.RefreshStops();
                    row.Delete();
                }
                else if (response == "KEEP")
                {
                    rqResponse.Add(stop.JobNumber, "rjob", "N");
                    row.Delete();
                }
                else if (response == "SNOOZE")
                {
                    break;
                }
            }

            // Commits the Delete calls so answered jobs leave the pending table; snoozed ones
            // stay.
            _dtRemoveJobs.AcceptChanges();
            AppVars.RefreshStops();
            _lLastDisplayed = System.Environment.TickCount;
        }
    }
}
