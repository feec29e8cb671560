/*
 * Keeps the application's shared data tables and job lists in static fields, and routes selection,
 * refresh and summaries to the list that matches AppConfig's application type. CurrentRow,
 * CurrentStop and SelectJob use ViewingCompleted to choose between RStopsList and RStopsDoneList,
 * and SelectJob sets that flag, so later CurrentStop reads follow the list where the job was
 * found. SummaryData walks the stops and tip tables once and feeds both RunningTipM3 and
 * SummaryInfo. SaveBins writes BinItem objects into the BinItems table, matching existing rows by
 * IntId or by job and bin. BinCollector is created on first read and bound to dataStops.
 */
using System;
using System.Collections.Generic;
using GenLib;
using GenLib.Location;
using System.Data;
using RMSLib.AppData;
using RMSLib.AppData.BinCollecting;

namespace RMSLib
{
    public class AppVars
    {
        #region Application Global Variables

        /// <summary>
        /// Source tag passed with SelectJob's debug log entries.
        /// </summary>
        private static readonly string LogSource = "AppVars";

        /// <summary>
        /// Events logged as fuel fill-ups
        /// </summary>
        public static dFuel dataFuel = new dFuel();
        /// <summary>
        /// The tblCMSStops table and objecct type
        /// </summary>
        public static dStops dataStops = new dStops();

        /// <summary>
        /// The tblCMSBins table and object type
        /// </summary>
        public static dBins dataBins = new dBins();
        /// <summary>
        /// The tip logged visits.
        /// </summary>
        public static dTip dataTip = new dTip();
        /// <summary>
        /// Messages sent from the office, to be displayed to the driver on dispatch.
        /// </summary>
        public static dMsgDispatch dataMsgDispatch = new dMsgDispatch();
        /// <summary>
        /// Driver comments on messages sent to the office.
        /// </summary>
        public static dMsgTruck dataMsgTruck = new dMsgTruck();

        public static dBinsOnBoard dataBinsOnBoard = new dBinsOnBoard();
        /// <summary>
        /// The tblCMSTipSites table and object type
        /// </summary>
        public static dTipLocations dataTipLocations = new dTipLocations();
        /// <summary>
        /// The tblCMSSections table and object type
        /// </summary>
        public static dSections dataSections = new dSections();

        /// <summary>
        /// Residential notes
        /// </summary>
        public static dNote dataNotes = new dNote();

        /// <summary>
        /// Residential RFID tags
        /// </summary>
        public static dRfidTag dataRfidTag = new dRfidTag();

        /// <summary>
        /// Backing table for FindBinItemsByJobNumber and SaveBins.
        /// </summary>
        public static dBinItems BinItems = new dBinItems();

        /// <summary>
        /// The filtered list of jobs (stops) from tblCMSStops for displaying bulk jobs.
        /// </summary>
        public static App.JobList BStopsList = new App.JobList();
        /// <summary>
        /// The filtered list of jobs (stops) from tblCMSStops for displaying residential jobs.
        /// </summary>
        public static App.ResJobList RStopsList = new App.ResJobList();
        /// <summary>
        /// Used instead of RStopsList by CurrentRow, CurrentStop and SelectJob whenever
        /// ViewingCompleted is true.
        /// </summary>
        public static App.ResDoneJobList RStopsDoneList = new App.ResDoneJobList();

        /// <summary>
        /// Only affects non-bulk types; Bulk always uses BStopsList. SelectJob sets it to match the
        /// list where it found the job.
        /// </summary>
        public static bool ViewingCompleted = false;

        #endregion

        /// <summary>
        /// The current item selected in the current datatable/list used.
        /// </summary>
        public static int CurrentRow
        {
            get
            {
                // Bulk ignores ViewingCompleted.
                if (AppConfig.Bulk)
                    return BStopsList.CurrentRow;
                // Every non-bulk type, including ResidentialNotes and Unassigned, reads a
                // residential list here.
                if (ViewingCompleted) return RStopsDoneList.CurrentRow;
                return RStopsList.CurrentRow;
            }
            set
            {
                // Mirrors the getter, so a value written here reads back from the same list as
                // long as AppType and ViewingCompleted don't change in between.
                if (AppConfig.Bulk) 
                    BStopsList.CurrentRow = value;
                else
                {
                    if (ViewingCompleted) RStopsDoneList.CurrentRow = value;
                    else RStopsList.CurrentRow = value;
                }
            }
        }
        /// <summary>
        /// The current stop (job) from the appropriate job list.
        /// </summary>
        public static dStopsRow CurrentStop
        {
            get
            {
                if (AppConfig.Bulk)
                    return BStopsList.CurrentStop;
                // Regular falls back to the other list when the preferred one has no current stop,
                // so a stop is returned if either list has one.
                if (AppConfig.Regular)
                {
                    dStopsRow res;
                    if (ViewingCompleted)
                    {
                        res = RStopsDoneList.CurrentStop;
                        if (res == null) return RStopsList.CurrentStop;
                        return res;
                    }
                    else
                    {
                        res = RStopsList.CurrentStop;
                        if (res == null) return RStopsDoneList.CurrentStop;
                        return res;
                    }
                }
                // Residential has no fallback and returns the chosen list's stop even when it is
                // null.
                if (AppConfig.Residential)
                {
                    if (ViewingCompleted)
                        return RStopsDoneList.CurrentStop;
                    return RStopsList.CurrentStop;
                }
                // ResidentialNotes and Unassigned get null here, even though CurrentRow uses the
                // residential lists for them.
                return null;
            }
        }
        /// <summary>
        /// A refresh in either the form or the 'shown' job list must also be reflected in the underlying data,
        /// thus all filter lists must be refreshed.
        /// </summary>
        public static void RefreshStops()
        {
            // Regular and Residential refresh both residential lists, whichever one is being
            // viewed; ResidentialNotes and Unassigned refresh nothing.
            if (AppConfig.Bulk)
                BStopsList.RefreshData();
            if (AppConfig.Regular)
            {
                RStopsList.RefreshData();
                RStopsDoneList.RefreshData();
            }
            if (AppConfig.Residential)
            {
                RStopsList.RefreshData();
                RStopsDoneList.RefreshData();
            }
        }

        /// <summary>
        /// Generates an exit code and its matching unlock code.
        /// </summary>
        /// <param name="psExitCode"></param>
        /// <param name="psUnlockCode"></param>
        public static void GetExitCode(ref string psExitCode, ref string psUnlockCode)
        {
            Random rand = new Random();
            // rand.Next(25) gives 0–24, so the letters are A–Y, and rand.Next(9) gives 0–8, so
            // each digit is 0–8; the result has the form "AB-123".
            psExitCode = ((char)(rand.Next(25) + 65)).ToString()
                + ((char)(rand.Next(25) + 65)).ToString()
                + "-"
                + rand.Next(9).ToString()
                + rand.Next(9).ToString()
                + rand.Next(9).ToString();
            // Uses character codes at positions 0, 1, 3, 4 and 5, skipping the dash; for "AB-123"
            // this is 65-65+66+49*50+51 = 2567.
            int iSum = 65 - psExitCode[0] + psExitCode[1] + psExitCode[3] * psExitCode[4] + psExitCode[5];
            // For 2567: 2567%26 = 19 gives 'T', (2567/3)%26 = 855%26 = 23 gives 'X', and the first
            // two digits are "25", so the unlock code is "TX25". iSum is always between 2393 and
            // 3281, so Substring(0, 2) always has four digits to take from.
            psUnlockCode = ((char)(65 + (iSum % 26))).ToString()
                + ((char)(65 + ((iSum / 3) % 26))).ToString()
                + iSum.ToString().Substring(0, 2);
        }
        /// <summary>
        /// Finds the largest known odometer reading.
        /// </summary>
        /// <returns>The largest odometer from the driver's start and, if requested, the tip visits</returns>
        public static int LargestOdometer(bool pbCheckTipStops)
        {
            // The session's start odometer is the floor of the result; int.Parse throws if it is
            // not an integer string.
            int x = int.Parse(App.aSession.StartOdometer);

            string sOdo = dTip.Fields.Odometer.ToString();
            if (pbCheckTipStops)
                foreach (System.Data.DataRow dr in dataTip.DataTable.Rows)
                {
                    // DBNull and empty cells are skipped; any other non-numeric text makes
                    // int.Parse throw. Example: start "1000" and tip odometers 1200, "", 1150 give
                    // 1200, or 1000 when pbCheckTipStops is false.
                    if ((dr[sOdo] != System.DBNull.Value) && (dr[sOdo].ToString() != ""))
                    {
                        int i = int.Parse(dr[sOdo].ToString());
                        if (i > x)
                            x = i;
                    }
                }

            return x;
        }
        /// <summary>
        /// Totals the sites, bins and volumes of the stops and tip visits.
        /// </summary>
        /// <param name="piSites"></param>
        /// <param name="piCompleted"></param>
        /// <param name="piSchedBins"></param>
        /// <param name="pfSchedM3"></param>
        /// <param name="pfCompM3"></param>
        /// <param name="pfRTipM3"></param>
        /// <param name="pfTipM3"></param>
        public static void SummaryData(ref int piSites, ref int piCompleted, ref int piSchedBins, ref float pfSchedM3, ref float pfCompM3, ref float pfRTipM3, ref float pfTipM3)
        {
            System.Data.DataTable dt = AppVars.dataStops.DataTable;
            string sTotalTips;
            // Stops whose TipIdx text equals this count feed pfRTipM3; with two tip rows, for
            // example, only stops with TipIdx "2" add to it.
            sTotalTips = AppVars.dataTip.DataTable.Rows.Count.ToString();

            // Every output is reset, so values passed in are ignored.
            piSites = 0;
            piCompleted = 0;
            piSchedBins = 0;
            pfSchedM3 = 0;
            pfCompM3 = 0;
            pfRTipM3 = 0;
            pfTipM3 = 0;

            foreach (System.Data.DataRow _dr in dt.Rows)
            {
                dStopsRow dr = new dStopsRow(_dr);
                // Bulk counts failed jobs as completed sites but adds volume only for jobs that
                // completed without failing, using ContainersToService; a completed 3 m3 job with
                // 2 containers adds 6.
                if (AppConfig.Bulk)
                {
                    if (dr.JobCompleted || dr.JobFailed)
                    {
                        piCompleted += 1;
                        if (!dr.JobFailed && dr.JobCompleted)
                            pfCompM3 += dr.ContainerSize * dr.ContainersToService;
                    }
                }
                // Regular and Residential instead use JobFinished and the ContainersServiced
                // count, and also add to the running tip volume.
                if (AppConfig.Regular)
                    if (dr.JobFinished)
                    {
                        piCompleted += 1;
                        pfCompM3 += dr.ContainerSize * dr.ContainersServiced;
                        if (dr.TipIdx == sTotalTips)
                            pfRTipM3 += dr.ContainerSize * dr.ContainersServiced;
                    }
                if (AppConfig.Residential)
                    if (dr.JobFinished)
                    {
                        piCompleted += 1;
                        pfCompM3 += dr.ContainerSize * dr.ContainersServiced;
                        if (dr.TipIdx == sTotalTips)
                            pfRTipM3 += dr.ContainerSize * dr.ContainersServiced;
                    }
                // Scheduled bins, scheduled volume and the site count include every stop
                // regardless of its state or the app type.
                piSchedBins += dr.ContainersToService;
                pfSchedM3 += dr.ContainerSize * dr.ContainersToService;
                piSites += 1;
            }

            // pfTipM3 sums the tip rows' NetWeight values, which SummaryInfo shows as weight
            // tipped; blank cells are skipped and other non-numeric text makes float.Parse throw.
            foreach (System.Data.DataRow dr in dataTip.DataTable.Rows)
                if ((dr[dTip.Fields.NetWeight.ToString()] != System.DBNull.Value) && (dr[dTip.Fields.NetWeight.ToString()].ToString() != ""))
                    pfTipM3 += float.Parse(dr[dTip.Fields.NetWeight.ToString()].ToString());
        }
        /// <summary>
        /// The volume completed since the last tip visit.
        /// </summary>
        /// <returns>The M3 serviced since the last tip</returns>
        public static float RunningTipM3()
        {
            int iTotalTips = 0;
            int iScheduled = 0;
            int iCompleted = 0;
            float fScheduledM3 = 0;
            float fTotalCompletedM3 = 0;
            float testRTipM3 = 0;
            float testTipM3 = 0;
            // Runs the full summary and keeps only the running tip volume; every other output is
            // discarded.
            SummaryData(ref iTotalTips, ref iCompleted, ref iScheduled, ref fScheduledM3, ref fTotalCompletedM3, ref testRTipM3, ref testTipM3);
            return testRTipM3;
        }
        /// <summary>
        /// Formatted for use on screen interface
        /// </summary>
        /// <returns></returns>
        public static string SummaryInfo()
        {
            int iSites = 0;
            int iCompleted = 0;
            int iSchedBins = 0;
            float fSchedM3 = 0;
            float fCompM3 = 0;
            float fRTipM3 = 0;
            float fTipM3 = 0;
            SummaryData(ref iSites, ref iCompleted, ref iSchedBins, ref fSchedM3, ref fCompM3, ref fRTipM3, ref fTipM3);

            string sOut = string.Empty;
            // The contract line appears only when more than one device item exists and the current
            // device id is found, showing the Id when TenantName is empty.
            if (Device.DeviceItems.Count > 1)
            {
                DeviceItem res = Device.FindDeviceById(Device.DeviceId);
                if (res != null)
                {
                    sOut = string.Format("Contract Name:     {0}\r\n\r\n", string.IsNullOrEmpty(res.TenantName) ? res.Id : res.TenantName);
                }
            }
            // The M3 lines are included only for Regular, while the tip and fuel totals read the
            // tables' row counts directly.
            sOut += "Scheduled Sites:   " + iSites.ToString() + "\r\n"
                    + "Completed Sites:   " + iCompleted.ToString() + "\r\n"
                    + "Scheduled Bins:    " + iSchedBins.ToString() + "\r\n"
                    + (AppConfig.Regular ? "Scheduled M3:      " + fSchedM3.ToString() + "\r\n" : "")
                    + (AppConfig.Regular ? "Completed M3:      " + fCompM3.ToString() + "\r\n" : "")
                    + "Start Time:        " + App.aSession.LoginTime.ToString("HH:mm") + "\r\n"
                    + "Start Odometer:    " + App.aSession.StartOdometer + "\r\n"
                    + "Total Tip Visits:  " + AppVars.dataTip.DataTable.Rows.Count + "\r\n"
                    + "Total Wght Tipped: " + fTipM3 + "\r\n"
                    + (AppConfig.Regular ? "M3 since last tip: " + fRTipM3 + "\r\n" : "")
                    + "Total Fuel Stops:  " + AppVars.dataFuel.DataTable.Rows.Count;
            return sOut;
        }

        /// <summary>
        /// For debug only, allows data to be inserted in the gps Data located in queued messages
        /// </summary>
        static private VehiclePos m_debugGpsData;

        public static VehiclePos DebugGpsData
        {
            get { return AppVars.m_debugGpsData; }
            set { AppVars.m_debugGpsData = value; }
        }

        static private AppData.BinCollecting.BinCollector _binCollector;

        public static AppData.BinCollecting.BinCollector BinCollector
        {
            // Jobs is assigned only when the collector is first created, and every later read
            // returns that same instance.
            get
            {
                if (_binCollector == null)
                {
                    _binCollector = new RMSLib.AppData.BinCollecting.BinCollector();
                    _binCollector.Jobs = AppVars.dataStops;
                }
                return _binCollector;
            }
        }

        internal static List<AppData.BinCollecting.BinItem> FindBinItemsByJobNumber(string jobNum)
        {
            return BinItems.FindByJobNumber(jobNum);
        }

        static public void SaveBins(BinItem bin)
        {
            // A null bin is ignored; otherwise it goes through the list overload.
            if (bin == null) { return; }
            SaveBins(new List<BinItem>() { bin });
        }
        static public void SaveBins(List<BinItem> bins)
        {
            // A null or empty list returns without touching the table.
            if (bins == null || bins.Count == 0) { return; }
            System.Data.DataTable dt = AppVars.BinItems.DataTable;
            foreach (BinItem bin in bins)
            {
                System.Data.DataRow row = null;
                System.Data.DataRow[] rows = null;
                // A positive IntId identifies an existing row; otherwise the lookup uses job and
                // bin, e.g. "JobNumber='J1' AND BinID='B7'".
                if (bin.IntId > 0)
                {
                    rows = dt.Select(String.Format("IntId={0}", bin.IntId));
                }
                else
                {
                    rows = dt.Select(String.Format("JobNumber='{0}' AND BinID='{1}'", bin.JobNumber, bin.BinID));
                }
                // The first match is updated in place; with no match, a new row is added to the
                // table before it is filled.
                if (rows.Length > 0)
                {
                    row = rows[0];
                }
                else
                {
                    row = dt.NewRow();
                    dt.Rows.Add(row);
                }
                dBinItems.SaveBinItemTo(bin, row);
                // AcceptChanges marks the row unchanged, so the table's change tracking does not
                // report these edits as added or modified.
                row.AcceptChanges();
            }
            // Also accepts any other pending changes in the whole BinItems table.
            dt.AcceptChanges();
        }

        public static dStopsRow SelectJob(string jobNum)
        {
            int index = -1;
            // Regular and Residential search the pending list first and then the done list; Bulk,
            // ResidentialNotes and Unassigned search only BStopsList.
            if (AppConfig.Regular || AppConfig.Residential)
            {
                index = AppVars.RStopsList.GetRowIndexOfJob(jobNum);
                if (index >= 0)
                {
                    GenLib.Utils.Log.AddDebug(String.Format("Found the job in RStopsList: {0}", index), AppVars.LogSource);
                    AppVars.RStopsList.CurrentRow = index;
                    // Cleared so that CurrentStop and CurrentRow read RStopsList, the list that
                    // now holds the selection.
                    AppVars.ViewingCompleted = false;
                    return AppVars.RStopsList.CurrentStop;
                }
                else
                {
                    index = AppVars.RStopsDoneList.GetRowIndexOfJob(jobNum);
                    if (index >= 0)
                    {
                        GenLib.Utils.Log.AddDebug(String.Format("Found the job in RStopsDoneList: {0}", index), AppVars.LogSource);
                        AppVars.RStopsDoneList.CurrentRow = index;
                        // Set so that CurrentStop and CurrentRow read the done list where the job
                        // was found.
                        AppVars.ViewingCompleted = true;
                        return AppVars.RStopsDoneList.CurrentStop;
                    }
                }
            }
            else
            {
                index = AppVars.BStopsList.GetRowIndexOfJob(jobNum);
                if (index >= 0)
                {
                    GenLib.Utils.Log.AddDebug(String.Format("Found the job in BStopsList: {0}", index), AppVars.LogSource);
                    AppVars.BStopsList.CurrentRow = index;
                    // Bulk reads ignore this flag, but it is reset so that a later switch to a
                    // residential view starts on the pending list.
                    AppVars.ViewingCompleted = false;
                    return AppVars.BStopsList.CurrentStop;
                }
            }
            // On a miss, no list's CurrentRow and no ViewingCompleted value has been changed.
            GenLib.Utils.Log.AddDebug(String.Format("Job not found: {0}", jobNum), AppVars.LogSource);
            return null;
        }
        public static void DebugRemoveBins(dStopsRow job, List<RMSLib.AppData.BinCollecting.BinLiftData> bins)
        {
        }

        public static void DebugResetTestingTags(string[][] tags)
        {
        }
        public static void DebugUseBinsAsScheduled(dStopsRow job, List<RMSLib.AppData.BinCollecting.BinLiftData> bins)
        {
        }
    }
}
