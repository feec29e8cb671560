/*
 * Adds jobs sent by dispatch to the driver's stop list. Process reads the out/stoplist rows and
 * rejects jobs already on the run. Each remaining job is either loaded at once or, when the
 * response carries Ask="Y", parked in a static table. JobDispatcher works through the parked jobs
 * with an accept, reject or snooze prompt and replies to dispatch for each decision. That table is
 * the only state the two methods share.
 */
using System.Data;
using System.Windows.Forms;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;
using RMSLib.AppRequests;




namespace RMSLib.AppResponses
{
    public class rsIncomingJobs
    {
        /// <summary>
        /// Jobs waiting for the driver's answer; created on first use as an empty copy of the first
        /// batch's schema, so it includes the Dispatched column added below.
        /// </summary>
        private static DataTable _dtIncomingJobs;

        public static void Process( QResponse pqr)
        {
            bool addedJob = false;

            var xdoc = pqr.XmlData;
            var dtJobs = XmlLib.XmlNodeToDataTable(xdoc.GetXmlNode("out/stoplist"));

            if (dtJobs == null || dtJobs.Rows.Count == 0)
            {
                rqError.Add(pqr.QueueId, string.Empty, "DJ1"); // No jobs received in dispatched jobs response
            }
            else
            {
                dtJobs.Columns.Add(AppVars.dataStops.FieldIn[dStops.Fields.Dispatched].ToString()); //add this column as it is not given by server.

                if (_dtIncomingJobs == null)
                    _dtIncomingJobs = dtJobs.Clone();

                for (int i = 0; i < dtJobs.Rows.Count; i++)
                {
                    var row = dtJobs.Rows[i];
                    string newJobNo = row[AppVars.dataStops.FieldIn[dStops.Fields.JobNumber].ToString()].ToString();
                    
                    // A job number already on the run is reported as DJ2 and skipped, while the
                    // other rows of the batch still go through.
                    var dbstop = AppVars.dataStops.FindStop(newJobNo);
                    if (dbstop != null)
                    {
                        rqError.Add(pqr.QueueId, dbstop.JobNumber, "DJ2");
                        continue;
                    }

                    // Ask is read from the whole response, so in one batch either every new job
                    // waits for the driver or none does.
                    if (xdoc.GetXmlAttribute("Ask") == "Y")       
                    {
                        _dtIncomingJobs.ImportRow(row);
                        _dtIncomingJobs.AcceptChanges(); 
                        continue;
                    }

                    row[AppVars.dataStops.FieldIn[dStops.Fields.Dispatched].ToString()] = true.ToString();
                    var newrow = AppVars.dataStops.ImportDataRow(row);
                    var stop = new dStopsRow(newrow);
                    // Non-residential apps show each added job, with its position in the title
                    // when the batch has several, e.g. "(2/3)"; Residential loads it silently.
                    if (AppConfig.AppType != AppConfig.AppTypeEnum.Residential)
                        GenLib.ElvoRix.piMessage.Show("Dispatch has added this job to your run:\r\n\r\n" + stop.BHeader(), "Incoming Job Received" + (dtJobs.Rows.Count > 1 ? " (" + (i + 1) + "/" + dtJobs.Rows.Count + ")" : ""));

                    AppVars.dataStops.LoadImportedDataRow(stop.DataRow);
                    rqResponse.Add(stop.JobNumber, "job", "A");

                    addedJob = true;
                }

                // The stop list is refreshed once after the loop, and only if a job was loaded.
                if (addedJob)
                {
                    AppVars.RefreshStops();
                }
            }

            tQueue.ResponseProcessed(pqr.QueueId);
        }

        private static long _lLastDisplayed;

        /// <summary>
        /// method to prompt driver for incoming jobs.
        /// note that this method will only display 1 snoozeable message at a time. ie. to prevent continuous annoyance to drivers
        /// </summary>
        public static void JobDispatcher()
        {
            if (_dtIncomingJobs == null || _dtIncomingJobs.Rows.Count == 0)
                return;

            // Allows at most one prompt pass per 15000 ms of TickCount; the first call, with
            // _lLastDisplayed still 0, is never held back.
            if (_lLastDisplayed > 0 && System.Environment.TickCount - _lLastDisplayed < (1000 * 15))
                return;

            bool bAddedJobs = false;
            int removeCount = 0;

            for (int i = 0, l= _dtIncomingJobs.Rows.Count; i < l; i++)
            {
                // Accepted and rejected rows are deleted and committed at once, so later rows
                // shift down; removeCount corrects for this, e.g. after the first of three jobs is
                // accepted, i = 1 reads row 0.
                var index = i - removeCount;
                        
                _dtIncomingJobs.Rows[index][AppVars.dataStops.FieldIn[dStops.Fields.Dispatched].ToString()] = true.ToString();
                var newrow = AppVars.dataStops.ImportDataRow(_dtIncomingJobs.Rows[index]);
                dStopsRow stop = new dStopsRow(newrow);

                string responseAccept = "ACCEPT";
                // Residential apps skip the prompt and accept every pending job.
                if (AppConfig.AppType != AppConfig.AppTypeEnum.Residential)
                    responseAccept = GenLib.ElvoRix.piMessage.Prompt("Dispatch is requesting acceptance of job:\r\n\r\n" + stop.BHeader(), "Incoming Job Request" + (l > 1 ? " (" + (i + 1) + "/" + l + ")" : ""), "ACCEPT", "REJECT", "SNOOZE");

                if (responseAccept == "ACCEPT")
                {
                    AppVars.dataStops.LoadImportedDataRow(stop.DataRow);
                    if (!AppVars.ViewingCompleted)
                        AppVars.CurrentRow++;
                    else if (AppConfig.Regular || AppConfig.Residential)
                        AppVars.RStopsList.CurrentRow++;
                    rqResponse.Add(stop.JobNumber, "job", "Y");
                    _dtIncomingJobs.Rows[index].Delete();
                    _dtIncomingJobs.AcceptChanges(); 
                    removeCount++;
                    bAddedJobs = true;
                }
                else if (responseAccept == "REJECT")
                {
                    rqResponse.Add(stop.JobNumber, "job", "N");
                    _dtIncomingJobs.Rows[index].Delete();
                    _dtIncomingJobs.AcceptChanges(); 
                    removeCount++;
                }
                else if (responseAccept == "SNOOZE")
                {
                    // Snooze ends the pass, and this job and the ones after it stay pending for a
                    // later call.
                    break;
                }
            }
            
            _dtIncomingJobs.AcceptChanges(); 
            if (bAddedJobs)
            {
                AppVars.RefreshStops();
            }

            // Set after every pass, snoozed or not, which starts the next 15-second wait.
            _lLastDisplayed = System.Environment.TickCount;
        }
    }
}
