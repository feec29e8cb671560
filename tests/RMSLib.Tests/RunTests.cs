/*
 * These tests load a run into the terminal's static state and check how its jobs are looked up,
 * completed, corrected, lifted, paged and summarised. The data lives in static members shared by
 * every test, so each test calls LoadRun first. LoadRun resets the session and the request queue,
 * loads the code tables, then passes the stops fixture through rsStops as if the server had
 * replied with it. ShowList gives a job list a panel to lay its tiles out on. The tests call it
 * before they rely on a current row or on jobs moving between the pending and done lists.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppData.BinCollecting;
using RMSLib.AppRequests;
using RMSLib.AppResponses;
using RMSLib.AppUI;
using Xunit;

namespace RMSLib.Tests
{
    /// <summary>
    /// A run as the terminal holds it: the code tables and the stop list of the server's replies
    /// (Data/codes.xml, Data/stops.xml) go through rsStops into the stops table, and the jobs are
    /// worked through dStopsRow, the job lists and the requests.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// The app type and the correction window in minutes (5 unless given) are set first.
        /// Clearing with true then empties whatever session and queue an earlier test left behind.
        /// </summary>
        internal static void LoadRun(AppConfig.AppTypeEnum type, int modMin = 5)
        {
            AppConfig.AppType = type;
            GenLib.Config.Vars.ModMin = modMin;
            aSession.Clear(true);
            tQueue.ClearQueue(true);
            CodeListTests.LoadCodes();
            var stops = CodeListTests.Fixture("stops.xml");
            // The response is a plain object array whose fourth item is the fixture's XML text.
            // Processing it fills AppVars.dataStops and the job lists that the assertions read.
            rsStops.Process(new QResponse(new object[] { "S1", "stops", 0, stops.OuterXml, false, false }));
        }

        /// <summary>
        /// The host lays a list's tiles out before it keeps a current row.
        /// </summary>
        internal static void ShowList(JobList list, int rows, int cols)
        {
            // The panel is never shown. It only supplies a size and font for a grid of rows by
            // cols tiles, so 1 by 2 holds two jobs per page.
            var container = new Panel { Size = new System.Drawing.Size(400, 200) };
            list.InitialiseList(container, rows, cols, container.Font);
        }

        /// <summary>
        /// Returns null for a number that is not in the run, as the lookup of 99999 expects.
        /// </summary>
        static dStopsRow Job(string number)
        {
            return AppVars.dataStops.FindStop(number);
        }

        [Fact]
        public void StopListIsImportedAndLookedUp()
        {
            LoadRun(AppConfig.AppTypeEnum.Regular);

            Assert.Equal("Bell Cafe", Job("10458").CustName);
            Assert.Null(Job("99999"));
            // Looks a job up by the tag of one of its bins rather than by job number.
            Assert.Equal("10459", AppVars.dataStops.FindStopByRfid("TAG-C").JobNumber);
            // Route lines 9, 10, 11 keep their numeric order.
            Assert.Equal(new[] { "10457", "10458", "10459" },
                Enumerable.Range(0, AppVars.RStopsList.Count).Select(i => AppVars.RStopsList[i].JobNumber).ToArray());

            // Expected bins: the tags, then untagged ones up to the container count.
            Assert.Equal(new[] { "TAG-A", "TAG-B" }, Job("10457").Bins.Select(b => b.BinID).ToArray());
            // Job 10459 has one tagged bin and a container count of three, so two bins with empty
            // ids fill the gap.
            Assert.Equal(new[] { "TAG-C", "", "" }, Job("10459").Bins.Select(b => b.BinID).ToArray());

            // In the Regular app the header is route line and customer name, then the address,
            // then service type, count and size. The waste type follows after a bare "\n" rather
            // than "\r\n".
            Assert.Equal("9. Acme Foods\r\n12 High St, Northside, NSW 2000\r\n[D1] 2 x 240L\nGEN", Job("10457").RHeader());
            Assert.Equal("10458", Job("10457").NextStop().JobNumber);
            // The next job's name, address and service type; the last job on the route shows "Last
            // Job" instead.
            Assert.Equal("Next: Corner Store 40 Low Rd, D2", Job("10458").NextRStopHeader());
            Assert.Equal("Last Job", Job("10459").NextRStopHeader());
        }

        [Fact]
        public void RegularJobsCompleteFailReopenAndLockAfterTheCorrectionWindow()
        {
            LoadRun(AppConfig.AppTypeEnum.Regular);
            ShowList(AppVars.RStopsList, 2, 2);
            ShowList(AppVars.RStopsDoneList, 2, 2);

            // Each call sets the status and queues one request, which gives the count of 2 checked
            // below.
            Job("10457").RStopServiced();
            Job("10458").RStopFailed();
            Assert.Equal("C", Job("10457").JobStatus);
            Assert.Equal("F", Job("10458").JobStatus);
            Assert.Equal(2, tQueue.RequestCount);

            // Within the window both stay in the pending list and may be corrected.
            AppVars.dataStops.CheckCorrectionPeriod();
            // Both touched jobs are still inside the 5-minute window, so all three jobs stay
            // pending.
            Assert.Equal(3, AppVars.RStopsList.Count);
            // A correction clears the failed status back to empty.
            Assert.True(Job("10458").RMakeCorrection());
            Assert.Equal("", Job("10458").JobStatus);
            Assert.Equal(1, Job("10458").ContainersServiced);

            // Job 10457 (route line 9) closes while 10458 (line 10) is the current job.
            AppVars.SelectJob("10458");
            // TickCount counts milliseconds, so 6 * 60000 = 360000 ms puts the job six minutes
            // back, past the 5-minute window.
            Job("10457").Timestamp = Environment.TickCount - 6 * 60000;
            AppVars.dataStops.CheckCorrectionPeriod();
            Assert.False(Job("10457").CanCorrect);
            Assert.False(Job("10457").RMakeCorrection());
            // Only the closed job leaves the pending list; the current job is not moved.
            Assert.Equal(new[] { "10458", "10459" },
                Enumerable.Range(0, AppVars.RStopsList.Count).Select(i => AppVars.RStopsList[i].JobNumber).ToArray());
            // The closed job lands at the head of the done list.
            Assert.Equal("10457", AppVars.RStopsDoneList[0].JobNumber);
            Assert.Equal("10458", AppVars.CurrentStop.JobNumber);
        }

        [Fact]
        public void FailedJobStaysCorrectableWhenTheWindowNeverCloses()
        {
            // With a window of 0 the failure below is still correctable straight away.
            LoadRun(AppConfig.AppTypeEnum.Regular, modMin: 0);
            Job("10458").RStopFailed();
            Assert.True(Job("10458").CanCorrect);
            Assert.True(Job("10458").RMakeCorrection());

            // With -1 set here, a fresh failure cannot be corrected at all.
            GenLib.Config.Vars.ModMin = -1;
            Job("10459").RStopFailed();
            Assert.False(Job("10459").RMakeCorrection());
        }

        [Fact]
        public void ResidentialJobCountsItsServicedBins()
        {
            // In the Residential app a job completes only once ContainersServiced reaches its bin
            // count, which is three for 10459.
            LoadRun(AppConfig.AppTypeEnum.Residential);
            var job = Job("10459");
            job.ContainersServiced = 2;
            job.ResStopServiced();
            Assert.NotEqual("C", job.JobStatus);
            job.ContainersServiced = 3;
            job.ResStopServiced();
            Assert.Equal("C", job.JobStatus);
            // The Residential header leaves out the customer name and shows the bin type's name
            // instead of its size.
            Assert.Equal("9. 12 High St, Northside, NSW 2000\r\n[D1] 2 x Wheelie bin\nGEN", Job("10457").RHeader());
        }

        [Fact]
        public void BulkJobIsCompleteOnceItsBinMovesAreDone()
        {
            LoadRun(AppConfig.AppTypeEnum.Bulk);
            var job = Job("10459");   // service D2: one bin off at the customer, no tip
            int binOn = 0, binOff = 0;
            bool onTodo = false, offTodo = false, tip = true, tipTodo = true, complete = true;
            // Every flag is passed by reference and overwritten. offTodo true means a bin still
            // has to come off at the customer.
            job.BulkJobStatus(ref binOn, ref binOff, ref onTodo, ref offTodo, ref tip, ref tipTodo, ref complete);
            Assert.True(offTodo);
            Assert.False(complete);

            string error = "";
            // An empty job number with the on-board flag set loads SK-100 onto the truck at
            // location D7.
            Assert.True(rqBins.Add("", "D7", "SK-100", "660L", true, false, false, ref error));
            Assert.Contains("SK-100", AppVars.dataBinsOnBoard.Serials().Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
            // Taking the bin off at C10459 for the job empties the on-board list. The move is
            // recorded in row 1 of dataBins, after the load in row 0.
            Assert.True(rqBins.Add("10459", "C10459", "SK-100", "660L", false, false, true, ref error));
            Assert.Empty(AppVars.dataBinsOnBoard.Serials().Rows);
            var move = new dBinsRow(AppVars.dataBins.DataTable.Rows[1]);
            // The location C10459 is recorded as type "C" and id "10459".
            Assert.Equal(new[] { "10459", "C", "10459" }, new[] { move.JobNumber, move.LocationType, move.LocationId });
            Assert.False(move.IsEmpty);

            job.BulkJobStatus(ref binOn, ref binOff, ref onTodo, ref offTodo, ref tip, ref tipTodo, ref complete);
            Assert.False(offTodo);
            Assert.True(complete);
            // An empty location is refused with the message checked below.
            Assert.False(rqBins.Add("10459", "", "SK-101", "660L", false, false, true, ref error));
            Assert.Equal("Please select a location", error);
        }

        [Fact]
        public void LiftsAreMatchedToTheExpectedBins()
        {
            LoadRun(AppConfig.AppTypeEnum.Residential);
            var job = Job("10459");

            var tagged = new BinLiftData("GEN") { RfidTagID = "TAG-C", HasRfidTag = true, WeightInKg = 20f };
            // A tagged lift matches the expected bin that carries the same tag.
            var bin = job.FindFirstMatchedBin(tagged);
            Assert.Equal("TAG-C", bin.BinID);
            job.LiftBin(bin, tagged);

            var untagged = new BinLiftData("GEN") { WeightInKg = 15f };
            // An untagged lift takes the first expected bin with an empty id.
            job.LiftBin(job.FindFirstMatchedBin(untagged), untagged);
            Assert.Equal(2, job.LiftedBinCount);
            // Weights add up: 20 + 15 = 35 kg.
            Assert.Equal(35f, job.BinsTotalWeightInKg);
            Assert.False(job.AllBinsAreLifted);

            // A tag that no expected bin carries finds no match, so it is lifted as an unscheduled
            // bin, which adds a fourth bin.
            Assert.Null(job.FindFirstMatchedBin(new BinLiftData("GEN") { RfidTagID = "TAG-X", HasRfidTag = true }));
            job.LiftUnscheduledBin(new BinLiftData("GEN") { RfidTagID = "TAG-X", HasRfidTag = true, WeightInKg = 5f });
            Assert.Equal(4, job.Bins.Count);
            // The second untagged lift fills the last empty-id bin, so all four bins count as
            // lifted.
            job.LiftBin(job.FindFirstMatchedBin(untagged), untagged);
            Assert.True(job.AllBinsAreLifted);
        }

        [Fact]
        public void SignatureAndPaymentAreStoredOnTheCurrentStop()
        {
            LoadRun(AppConfig.AppTypeEnum.Bulk);
            ShowList(AppVars.BStopsList, 2, 2);
            // SelectJob needs the list laid out. rqSign and rqPayment then save to whichever stop
            // is current.
            AppVars.SelectJob("10458");
            string error = "";
            Assert.True(rqSign.Save("10,10;20,20", ref error));
            Assert.Equal("10,10;20,20", Job("10458").Signature);

            // An amount that does not parse as a number is refused.
            Assert.False(rqPayment.Save("CASH", "ten", "", ref error));
            Assert.Equal("Please enter a valid amount", error);
            Assert.True(rqPayment.Save("CASH", "12.50", "R-1", ref error));
            // The static text box is replaced so that RefreshData has a control to fill from the
            // current stop.
            uiPayment.tbAmount = new TextBox();
            uiPayment.RefreshData();
            Assert.Equal("12.50", uiPayment.tbAmount.Text);
            Assert.Equal("CASH", Job("10458").PayMethod);
        }

        [Fact]
        public void CurrentJobFollowsTheListsAndPages()
        {
            LoadRun(AppConfig.AppTypeEnum.Regular);
            ShowList(AppVars.RStopsList, 1, 2);
            // Three jobs at two tiles per page make two pages.
            Assert.Equal(2, AppVars.RStopsList.MaxPages);

            AppVars.RStopsList.FirstRow();
            Assert.Equal("10457", AppVars.CurrentStop.JobNumber);
            AppVars.RStopsList.NextRow();
            // Two steps from the first job reach the third, which sits on page 2.
            AppVars.RStopsList.NextRow();
            Assert.Equal("10459", AppVars.CurrentStop.JobNumber);
            Assert.Equal(2, AppVars.RStopsList.PageNumber);
            // Row indexes count from zero, so the second job is row 1.
            Assert.Equal(1, AppVars.RStopsList.GetRowIndexOfJob("10458"));

            Assert.Equal("10458", AppVars.SelectJob("10458").JobNumber);
            Assert.Equal(1, AppVars.CurrentRow);
        }

        [Fact]
        public void RunSummaryCountsTheRun()
        {
            LoadRun(AppConfig.AppTypeEnum.Regular);
            aSession.StartOdometer = "120345";
            aSession.LoginTime = new DateTime(2026, 12, 18, 6, 30, 0);
            // One of three jobs completed gives the "Completed Sites: 1" line.
            Job("10457").RStopServiced();
            // A tip may be saved with its net weight left empty; it adds no weight.
            string error = "";
            // The trailing error argument is passed as the assertion message, so a failure shows
            // the reason.
            Assert.True(rqTip.Save("TIP1", "GEN,T", "", "", "", "D-1", "10457", "", "", ref error), error);
            Assert.True(rqTip.Save("TIP1", "GEN,T", "", "", "4000", "D-2", "10458", "", "", ref error), error);

            string summary = AppVars.SummaryInfo();
            Assert.Contains("Scheduled Sites:   3\r\n", summary);
            Assert.Contains("Completed Sites:   1\r\n", summary);
            // Bins from every job: 2 on 10457, 3 on 10459, and 1 on 10458 make 6.
            Assert.Contains("Scheduled Bins:    6\r\n", summary);
            Assert.Contains("Start Time:        06:30\r\n", summary);
            Assert.Contains("Start Odometer:    120345\r\n", summary);
            // Two tip visits: 0 kg from the empty net weight plus 4000 kg.
            Assert.Contains("Total Tip Visits:  2\r\nTotal Wght Tipped: 4000\r\n", summary);
            Assert.EndsWith("Total Fuel Stops:  0", summary);
            // Only the start odometer has been set, so it is the largest reading, returned as a
            // number.
            Assert.Equal(120345, AppVars.LargestOdometer(true));
        }
    }
}
