/*
 * These tests drive the bulk terminal's job detail, bin, tip, signature, note, fuel stop and tip
 * screens on the shared main form, always inside TerminalTests.OnTerminal so they run on the
 * form's own thread. Each modal pick list or confirmation is answered by an Answer timer that is
 * armed before the click or tap that opens it. Taps are made in one of two ways: by invoking the
 * protected focus handler, or as a real pointer click from an external command. Both ways then
 * pump the message loop. What the screens record is checked in the local data tables, in tQueue's
 * request queue filtered by process, and in the last test in a live queue server's recorded
 * requests.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GenLib.Threads;
using GenLib.UI;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppResponses;
using RMSLib.AppUI;
using Xunit;
using static RMSLib.Tests.TerminalTests;

namespace RMSLib.Tests
{
    /// <summary>
    /// The terminal's job, fuel-stop and tip screens on the main form, worked as a driver does;
    /// what they record is read back from the local tables and the request queue.
    /// </summary>
    public class TerminalBulkTests
    {
        /// <summary>
        /// A tap on a pick-list box: its focus opens the list once the tap is handled.
        /// </summary>
        static void Tap(TextBox tb)
        {
            // Focus handlers are protected, so reflection calls OnGotFocus directly, and the box
            // never has to own focus. DoEvents then runs what the handler posted. An Answer timer
            // must already be armed, or a modal list opened here waits with no one to answer it.
            typeof(Control).GetMethod("OnGotFocus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tb, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        /// <summary>
        /// A tap at the middle of a control, through the X server (as a finger's tap comes), then its handling.
        /// </summary>
        static void XTap(Control c)
        {
            // PointToScreen turns the control's centre into screen coordinates. For example, a
            // 100x40 box whose top-left corner is at screen (200,300) is clicked at (250,320).
            var p = c.PointToScreen(new System.Drawing.Point(c.Width / 2, c.Height / 2));
            // WaitForExit only waits for the command itself to end. The click event reaches the
            // form later, through its message queue.
            System.Diagnostics.Process.Start("xdotool", "mousemove " + p.X + " " + p.Y + " click 1").WaitForExit();
            // Twenty 50 ms pauses, about a second, each followed by DoEvents, give the real click
            // time to arrive and be handled. A modal dialog opened by the click runs its own loop
            // in the meantime.
            for (int i = 0; i < 20; i++) { System.Threading.Thread.Sleep(50); Application.DoEvents(); }
        }

        /// <summary>
        /// The bulk run logged in, its checklist answered and job 10458 (Bell Cafe) on its Detail screen.
        /// </summary>
        static void OpenDetailOfBellCafe(Form main)
        {
            // Setting HasActiveSession and firing login success skip the login screen and its
            // server round trip. The checklist is then the current screen, which AnswerChecklist
            // asserts before answering it.
            RunTests.LoadRun(AppConfig.AppTypeEnum.Bulk);
            aSession.HasActiveSession = true;
            uiRLogin.FireLoginSuccess();
            AnswerChecklist(main);
            AppVars.SelectJob("10458");
            Click(main, "Detail");
        }

        /// <summary>
        /// Returns the params of every queued request whose process column equals the name, in
        /// table order. Tests use Single() to prove exactly one was queued and Last() to read the
        /// latest. The name goes into a DataTable filter inside quotes, so it must not contain a
        /// quote.
        /// </summary>
        static string[] Requests(string process)
        {
            return tQueue.RequestQTable.Select("process='" + process + "'").Select(r => r["params"].ToString()).ToArray();
        }

        /// <summary>
        /// Calls the protected On&lt;evt&gt; handler by name, so "MouseDown" finds OnMouseDown. The
        /// event is a single left click at (x, y) in the control's own coordinates. An evt with no
        /// such handler makes GetMethod return null and Invoke throw.
        /// </summary>
        static void Mouse(Control c, string evt, int x, int y)
        {
            typeof(Control).GetMethod("On" + evt, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// An item of the status bar's system menu.
        /// </summary>
        static void Menu(string text)
        {
            // Takes the first ToolStrip found depth first under the message bar. It then searches
            // the drop-down items of all its drop-down buttons for exactly this text. First throws
            // if no item matches.
            ToolStrip bar = (ToolStrip)Find(uiMain.MessageBar, c => c is ToolStrip);
            bar.Items.OfType<ToolStripDropDownButton>().SelectMany(b => b.DropDownItems.Cast<ToolStripItem>()).First(i => i.Text == text).PerformClick();
        }

        static string Column(DataTable dt, string column)
        {
            // Joins a column's values in row order with commas, for example "0,1,2". One string
            // assertion then checks both the contents and their order.
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        [Fact]
        public void BulkJobRecordsItsBinsTipSignatureAndNote()
        {
            OnTerminal(main =>
            {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Bulk);
            // The route response adds one tip site, TIP1, with waste type and UOM "GEN,T". Pick(0)
            // on the tip screen's lists later takes this row, so the saved tip reads VendorId
            // TIP1, WasteType GEN and UOM T.
            rsRoute.Process(new QResponse(new object[] { "R1", "route", 0, "<out id=\"R1\" pr=\"route\" al=\"0\"><tip><row><vendor_no>TIP1</vendor_no><description>Northside landfill</description>" +
                "<geocode-x>151.23</geocode-x><geocode-y>-33.85</geocode-y><waste_type_uom>GEN,T</waste_type_uom></row></tip></out>", false, false }));
            // The jobnotes table is created only if absent and filled only while it has no
            // columns. A repeated run therefore keeps its single JN1 row, and Pick(0) on the note
            // list picks it.
            DataTable notes = dStaticList.DataSet.Tables["jobnotes"] ?? dStaticList.DataSet.Tables.Add("jobnotes");
            if (notes.Columns.Count == 0) { notes.Columns.Add("reason_code"); notes.Columns.Add("reason_description"); notes.Rows.Add("JN1", "Bin damaged"); }
            aSession.HasActiveSession = true;
            uiRLogin.FireLoginSuccess();
            AnswerChecklist(main);
            AppVars.SelectJob("10458");
            // The row is held here so that the signature and note checks later read this same job
            // directly.
            dStopsRow job = AppVars.CurrentStop;
            Click(main, "Detail");

            // A bin goes on board at the customer's site, then comes off again.
            Click(main, "Bin On");
            uiBinOn.tbSerial.Text = "S100";
            // The answer is armed before the tap that opens the location list, and picks its first
            // entry when the list appears.
            Answer(Pick(0));
            Tap(uiBinOn.tbLocation);
            Click(main, "Save");
            Assert.Equal("detail", uiMain.CurrentForm);
            // Single() also proves that the save queued exactly one bins request.
            Assert.Contains("BOn=T", Requests("bins").Single());
            Assert.Contains("SerNo=S100", Requests("bins").Single());
            Assert.Contains("JobNo=10458", Requests("bins").Single());
            // Bin Off becomes enabled once a bin is on board; the bulk test in TerminalTests finds
            // it disabled with none.
            Assert.True(uiJobDetail.bnBinOFF.Enabled);

            Click(main, "Bin Off");
            // The Bin Off screen comes pre-filled with the serial of the bin just put on.
            Assert.Equal("S100", uiBinOff.tbSerial.Text);
            Answer(Pick(0));
            Tap(uiBinOff.tbLocation);
            Click(main, "Save");
            Assert.Equal("detail", uiMain.CurrentForm);
            Assert.Contains("BOn=F", Requests("bins").Last());
            Assert.Equal(0, AppVars.dataBins.BOBCounter);

            // The job's tip: site, waste type and weights; the net weight follows.
            Click(main, "Tip");
            Assert.Equal("tip", uiMain.CurrentForm);
            Click(main, "New");
            // Each of the two answers is armed just before the tap that opens its list. The first
            // picks the tip site and the second picks the waste type and UOM pair.
            Answer(Pick(0));
            Tap(uiTip.tbLocation);
            Answer(Pick(0));
            Tap(uiTip.tbWTUOM);
            uiTip.tbDocketNumber.Text = "D-77";
            uiTip.tbWeightIn.Text = "1200";
            uiTip.tbWeightOut.Text = "800";
            Click(main, "Save");
            Assert.Equal("detail", uiMain.CurrentForm);
            DataRow tip = AppVars.dataTip.FindTip("10458");
            // The net weight is 1200 − 800 = 400, kept with two decimals as "400.00". The picked
            // "GEN,T" is stored as WasteType GEN and UOM T.
            Assert.Equal(new[] { "TIP1", "GEN", "T", "400.00", "D-77" },
                new[] { "VendorId", "WasteType", "UOM", "NetWeight", "DocketNumber" }.Select(c => tip[c].ToString()));
            Assert.Contains("NetW=400.00", Requests("tip").Single());

            // The customer signs.
            Click(main, "Sign");
            // The first visible Signature control found depth first is the customer's pad.
            Control pad = Find(main, c => c is Signature && c.Visible);
            // Down at (10,10), a move to (60,40), then up draws one stroke, so the pad holds
            // something to save when OK is clicked.
            Mouse(pad, "MouseDown", 10, 10);
            Mouse(pad, "MouseMove", 60, 40);
            Mouse(pad, "MouseUp", 60, 40);
            Click(main, "OK");
            Assert.Equal("detail", uiMain.CurrentForm);
            Assert.True(job.IsSigned);

            // A job note from the list.
            Answer(Pick(0));
            Click(main, "Note");
            Assert.Equal(new[] { "JN1", "Bin damaged" }, new[] { job.BJobNoteCode, job.BJobNoteText });
            // Completing the job sends its note and signature with it.
            Answer(f => Click(f, "CONFIRM"));
            Click(main, "Complete");
            // Single() proves that one job request carries the status, the note code and the
            // signature string exactly as the row holds it.
            string update = Requests("job").Single();
            Assert.Contains("Stat=C", update);
            Assert.Contains("JNCd=JN1", update);
            Assert.Contains("Sign=" + job.Signature, update);
            // Sending reduces a copy; the job keeps its note's code and text.
            Assert.Equal(new[] { "JN1", "Bin damaged" }, new[] { job.BJobNoteCode, job.BJobNoteText });
            uiMain.FireLogOff(false);
            });
        }

        [Fact]
        public void BinOffLocationPickedByTapsThenSaveIsReached()
        {
            OnTerminal(main =>
            {
            OpenDetailOfBellCafe(main);
            Click(main, "Bin On");
            uiBinOn.tbSerial.Text = "S200";
            Answer(Pick(0));
            Tap(uiBinOn.tbLocation);
            Click(main, "Save");
            Click(main, "Bin Off");
            // A list opened again by the tap on Save is cancelled.
            Timer lists = Answer(Pick(0), f => Click(f, "Cancel"));
            XTap(uiBinOff.tbLocation);
            XTap(uiBinOff.bnSave);
            // A timer left running with an answer still queued would answer some dialog in a later
            // test.
            lists.Stop();
            Assert.Equal("detail", uiMain.CurrentForm);
            Assert.Contains("BOn=F", Requests("bins").Last());
            uiMain.FireLogOff(false);
            });
        }

        [Fact]
        public void TipNetWeightIsWeightInLessWeightOutTypedOnThePads()
        {
            OnTerminal(main =>
            {
            OpenDetailOfBellCafe(main);
            Click(main, "Tip");
            Click(main, "New");
            // Each weight box is tapped for real. Its number pad is then answered by clicking the
            // digit buttons one at a time, then Accept.
            foreach (var w in new[] { Tuple.Create(uiTip.tbWeightIn, "18450"), Tuple.Create(uiTip.tbWeightOut, "11200") })
            {
                // Armed before XTap, because Answer only picks up modal forms and XTap's pumping
                // loop keeps running while the pad is open.
                Answer(f => { foreach (char d in w.Item2) Click(f, d.ToString()); Click(f, "Accept"); });
                XTap(w.Item1);
            }
            // The net weight is 18450 − 11200 = 7250, shown with two decimals.
            Assert.Equal("7250.00", uiTip.tbNetWeight.Text);
            // Cancel leaves the tip screen without saving.
            Click(main, "Cancel");
            uiMain.FireLogOff(false);
            });
        }

        [Fact]
        public void FuelStopsAreAddedUpdatedAndDeletedWithoutReusingANumber()
        {
            OnTerminal(main =>
            {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Bulk);
            GenLib.Config.Vars.UpdateFuel = true;
            // Emptying the fuel table makes the stop numbers start again at 0.
            AppVars.dataFuel.DataTable.Clear();
            aSession.HasActiveSession = true;
            uiRLogin.FireLoginSuccess();
            AnswerChecklist(main);
            Menu("Fuel Stops");
            Assert.Equal("fuel", uiMain.CurrentForm);
            Action<string> add = receipt =>
            {
                Click(main, "New");
                // Picks the second location entry; the check after three saves expects it to read
                // F2.
                Answer(Pick(1));
                Tap(uiFuel.tbLocation);
                uiFuel.tbLitres.Text = "40";
                uiFuel.tbReceipt.Text = receipt;
                Click(main, "Save");
            };
            add("R-0");
            add("R-1");
            add("R-2");
            // Stops are numbered 0, 1 and 2 in the order saved, and each save queues one fuel
            // request.
            Assert.Equal("0,1,2", Column(AppVars.dataFuel.DataTable, "JobNo"));
            Assert.Equal("F2", AppVars.dataFuel.DataTable.Rows[0]["Location"]);
            Assert.Equal(3, Requests("fuel").Length);

            // The second stop is corrected: its fields can be edited.
            Click(main, "Prev");
            Assert.Equal("R-1", uiFuel.tbReceipt.Text);
            Click(main, "Update");
            Assert.True(uiFuel.tbLitres.Enabled);
            uiFuel.tbLitres.Text = "55";
            Click(main, "Save");
            // An update keeps the rows and their numbers, and changes only that stop's litres.
            Assert.Equal("0,1,2", Column(AppVars.dataFuel.DataTable, "JobNo"));
            Assert.Equal("40,55,40", Column(AppVars.dataFuel.DataTable, "Litres"));
            Assert.Contains("Ltr=55", Requests("fuel").Last());

            // Deleted, then a new stop takes the next number instead of overwriting stop 2.
            Click(main, "Prev");
            Click(main, "Update");
            Click(main, "Delete");
            // The delete queues one dfuel request naming stop 1. The next new stop then gets 3,
            // one past the highest, although 1 is free and the table holds only two rows.
            Assert.Equal("JobNo=1", Requests("dfuel").Single());
            add("R-3");
            Assert.Equal("0,2,3", Column(AppVars.dataFuel.DataTable, "JobNo"));
            Assert.Equal("R-0,R-2,R-3", Column(AppVars.dataFuel.DataTable, "Receipt"));
            // Back leaves the fuel screen for the job list.
            Click(main, "Back");
            Assert.Equal("jobs", uiMain.CurrentForm);
            uiMain.FireLogOff(false);
            });
        }

        [Fact]
        public void TipsAreAddedUpdatedDeletedAndANotEmptyTruckLogsInAgain()
        {
            // This test talks to its own queue server, so the queue URLs, the device id and the
            // main assembly are set before the terminal is used.
            using (var server = new RmsQueueServer.QueueServer())
            {
                GenLib.Config.Vars.QueueUrl = server.QueueUrl;
                GenLib.Config.Vars.QueueSyncUrl = server.QueueUrl;
                GenLib.Config.Vars.GPSCom = "NONE";
                GenLib.Config.Vars.QueueMaxTries = 3;
                GenLib.Device.DeviceId = "MDT-0001";
                GenLib.Environment.MainAssembly = typeof(TerminalBulkTests).Assembly;
                OnTerminal(main =>
                {
                try
                {
                // The regular app type is set here and restored to Bulk in the finally block, so
                // later tests always see a bulk terminal.
                AppConfig.AppType = AppConfig.AppTypeEnum.Regular;
                GenLib.Config.Vars.UpdateTip = true;
                AppVars.dataTip.DataTable.Clear();
                uiRLogin.tbDriverId.Text = "101";
                uiRLogin.tbPinNumber.Text = "1234";
                uiRLogin.tbTruckNo.Text = "T21";
                uiRLogin.tbOdometer.Text = "1000";
                uiRLogin.cbMaintenance.Checked = true;
                // A real login against the server: the pin is accepted and a session starts.
                Click(main, "Login");
                Assert.True(aSession.HasActiveSession);
                Action<string> add = docket =>
                {
                    Menu("Tips");
                    Assert.Equal("tip", uiMain.CurrentForm);
                    Click(main, "New");
                    Answer(Pick(0));
                    Tap(uiTip.tbLocation);
                    Answer(Pick(0));
                    Tap(uiTip.tbWTUOM);
                    uiTip.tbDocketNumber.Text = docket;
                    uiTip.tbWeightIn.Text = "1000";
                    uiTip.tbWeightOut.Text = "400";
                    Click(main, "Save");
                };

                // A saved tip closes the screen.
                add("D-1");
                Assert.Equal("jobs", uiMain.CurrentForm);
                Assert.Equal("D-1", Column(AppVars.dataTip.DataTable, "DocketNumber"));

                Menu("Tips");
                // The title counts tips, and here there is one.
                Assert.Equal("Tip Stops - 1 of 1", uiTip.lblTitle.Text);
                Click(main, "Update");
                uiTip.tbDocketNumber.Text = "D-2";
                Click(main, "Save");
                Assert.Equal("D-2", Column(AppVars.dataTip.DataTable, "DocketNumber"));
                Assert.Contains("DockNo=D-2", Requests("tip").Last());

                Menu("Tips");
                Click(main, "Update");
                Click(main, "Delete");
                // A delete removes the local row and queues exactly one dtip request.
                Assert.Equal(0, AppVars.dataTip.DataTable.Rows.Count);
                Assert.Single(Requests("dtip"));

                // The truck is not empty: the tip goes up with a log-off and the driver is logged in again.
                aSession.TruckNotEmpty = true;
                // The old session key is kept to prove that the log-in after the tip starts a new
                // session.
                string key = aSession.SessionKey;
                add("D-3");
                // Two logins reach the server: the one above, and the one that follows the
                // automatic log-off.
                Assert.Equal(2, server.Find("login").Count);
                Assert.Equal("D-3", server.Find("tip").Last()["DockNo"]);
                Assert.Equal("T", server.Find("logoff").Last()["Auto"]);
                Assert.True(aSession.HasActiveSession);
                Assert.NotEqual(key, aSession.SessionKey);
                Assert.Equal("jobs", uiMain.CurrentForm);
                }
                finally
                {
                    // The log-off and restoring Bulk run even after a failed assertion, because
                    // the form is shared with every later test.
                    uiMain.FireLogOff(false);
                    AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
                }
                });
            }
        }
    }
}
