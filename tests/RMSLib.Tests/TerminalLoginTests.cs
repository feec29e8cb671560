/*
 * These tests run the shared terminal form against a local QueueServer that each test instance
 * creates and points the queue URLs at. The constructor and Dispose clear the request queue around
 * each test, and Dispose also stops the app threads and clears the session. Requests reach the
 * server, and responses dropped on it reach the terminal, only when the queue thread sends.
 * SendUntil therefore forces sends and pumps the UI thread until a condition holds. The server's
 * Find and Drop then let a test inspect what was sent and feed in office responses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GenLib;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppRequests;
using RMSLib.AppUI;
using RmsQueueServer;
using Xunit;
using static RMSLib.Tests.TerminalTests;

namespace RMSLib.Tests
{
    /// <summary>
    /// The terminal's main form (TerminalTests builds it) against the RMS queue server stand-in:
    /// a driver logs in through the login screen, works the run and logs off; the status bar shows
    /// the office's messages and the state of the login and the network.
    /// </summary>
    public class TerminalLoginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server.
        /// </summary>
        readonly QueueServer m_server = new QueueServer();

        public TerminalLoginTests()
        {
            // Both URLs point at this server before any screen sends a request.
            Config.Vars.QueueUrl = m_server.QueueUrl;
            Config.Vars.QueueSyncUrl = m_server.QueueUrl;
            Config.Vars.GPSCom = "NONE";
            Config.Vars.QueueMaxTries = 3;
            Device.DeviceId = "MDT-0001";
            GenLib.Environment.MainAssembly = typeof(TerminalLoginTests).Assembly;
            AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
            // Requests left over from an earlier test are cleared, so Single() and Last() checks
            // see only this test's requests.
            tQueue.ClearQueue(true);
        }

        public void Dispose()
        {
            aThreads.Stop();
            m_server.Dispose();
            aSession.Clear(true);
            tQueue.ClearQueue(true);
        }

        /// <summary>
        /// Waits on the terminal's thread, sending the queue now as the queue thread does when asked.
        /// </summary>
        static void SendUntil(Func<bool> condition)
        {
            // Polls every 50 ms for up to 20 s. Each round asks the queue thread to send now and
            // then pumps the message loop, because this runs on the UI thread and screens update
            // only through DoEvents. The final assert reports "timed out" if the condition still
            // fails.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 20000)
            {
                tThreads.QueueThread.FireNow = true;
                Thread.Sleep(50);
                Application.DoEvents();
            }
            Assert.True(condition(), "timed out");
        }

        static void LogIn(Form main, string pin)
        {
            // Every login field is filled and the maintenance box is ticked; the tests here pass
            // 1234 as the accepted pin and 9999 as a refused one.
            uiRLogin.tbDriverId.Text = "101";
            uiRLogin.tbPinNumber.Text = pin;
            uiRLogin.tbTruckNo.Text = "T21";
            uiRLogin.tbOdometer.Text = "1000";
            uiRLogin.cbMaintenance.Checked = true;
            Click(main, "Login");
        }

        static string Row(int job)
        {
            return "<row><job_number>" + job + "</job_number><name>Shop " + job + "</name><address_1>1 Quay St</address_1><city>Northside</city>" +
                "<route_line>" + (job - 20590) + "</route_line><containers>1</containers><serv_type>D1</serv_type><waste_type>GEN</waste_type></row>";
        }

        [Fact]
        public void DriverLogsInWorksAJobFromItsTileAndLogsOff()
        {
            OnTerminal(main =>
            {
            using (var dialogs = new DialogAnswerer("CONFIRM"))
            {
                LogIn(main, "9999");
                Assert.Equal("login", uiMain.CurrentForm);
                LogIn(main, "1234");
                // Across both attempts exactly one dialog was seen, and it was the refusal.
                Assert.Contains("Not able to log on, Driver Id and/or password not matching (CODE:001)", dialogs.Seen.Single());

                // The start-run checklist comes first: OK is refused until its mandatory items are answered.
                Click(main, "OK");
                Assert.Equal("checklist", uiMain.CurrentForm);
                Assert.Matches("Truck.*Brakes tested.*Tyres", dialogs.Seen.Last().Replace("\n", " "));
                Assert.DoesNotContain("Radio", dialogs.Seen.Last());
                AnswerChecklist(main);
                var tiles = AppVars.BStopsList._TBList.Cast<JobListItem>().ToList();
                // A page has six tiles; with three jobs, the last three tiles have no job and give
                // null.
                Assert.Equal(new[] { "Acme Foods", "Bell Cafe", "Corner Store", null, null, null }, tiles.Select(t => t.Job?.CustName));

                // Four jobs dispatched to the run fill a second page of tiles.
                m_server.Drop("jobs", "<out pr=\"job\"><stoplist>" + Row(20601) + Row(20602) + Row(20603) + Row(20604) + "</stoplist></out>");
                // The three loaded jobs plus four dispatched make 7.
                SendUntil(() => AppVars.BStopsList.Count == 7 && dialogs.Seen.Count == 6);
                Click(main, "Next");
                // Seven jobs overflow the six tiles, so the second page starts with the seventh
                // job, 20604, and the tile after it is empty.
                Assert.Equal(new[] { "Shop 20604", null }, tiles.Take(2).Select(t => t.Job?.CustName));
                // A tap on the tile, made through its protected OnClick.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tiles[0], new object[] { EventArgs.Empty });
                Assert.Equal("detail", uiMain.CurrentForm);
                Assert.Contains("Shop 20604", uiJobDetail.tbJobDescription.Text);

                Click(main, "Complete");
                Assert.Equal("C", AppVars.dataStops.FindStop("20604").JobStatus);
            }
            SendUntil(() => m_server.Find("job").Any(r => r["JobNo"] == "20604" && r["Stat"] == "C"));
            // The checklist's answers go up to the server as one request in this exact form.
            Assert.Equal("1\n1\nY\r1\n2\nGood\r1\n3\nN", m_server.Find("RunCheckList").Single()["CheckListAnswers"]);
            uiMain.FireLogOff(false);
            Assert.Equal("login", uiMain.CurrentForm);
            // The log-off carries the odometer typed at login.
            Assert.Equal("1000", m_server.Find("logoff").Single()["Odom"]);
            });
        }

        [Fact]
        public void ARestartedTerminalResumesItsRunAndSendsWhatWasQueuedBeforeIt()
        {
            OnTerminal(main =>
            {
            AppConfig.AppType = AppConfig.AppTypeEnum.Regular;
            try
            {
                // The regular run's lists are shown as in TerminalTests' regular test.
                RunTests.ShowList(AppVars.RStopsList, 2, 2);
                RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
                using (new DialogAnswerer("CONFIRM"))
                {
                    LogIn(main, "1234");
                    AppVars.SelectJob("10457");
                    // Services job 10457, which the checks after the restart find with status C.
                    uiRJobDetail.ServiceStop();
                }
                // Killed before the queue went: a new terminal has only what was saved.
                aThreads.Stop();
                // Clearing the session flag, the in-memory tables and the request queue leaves
                // only what was saved, as a freshly started terminal would have.
                aSession.HasActiveSession = false;
                AppVars.dataStops.DataTable.Clear();
                AppVars.dataTipLocations.DataTable.Clear();
                AppVars.dataSections.DataTable.Clear();
                tQueue.RequestQTable.Clear();
                tQueue.RequestQTable.DataSet?.Tables.Clear();
                // Resume is private and static, so it is invoked through reflection.
                typeof(uiMain).GetMethod("Resume", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Assert.Equal("jobs", uiMain.CurrentForm);
                Assert.Equal("C", AppVars.dataStops.FindStop("10457").JobStatus);
                Assert.Contains(AppVars.dataTipLocations.DataTable.Rows.Cast<DataRow>(), r => (string)r["Description"] == "Northside landfill");
                Assert.NotEmpty(AppVars.dataSections.DataTable.Rows);
                // The job's completion, queued before the restart, still reaches the server.
                SendUntil(() => m_server.Find("job").Any(r => r["JobNo"] == "10457" && r["Stat"] == "C"));
            }
            finally
            {
                uiMain.FireLogOff(false);
                AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
            }
            });
        }

        [Fact]
        public void OfficeMessageShowsFlickersAndIsSpokenWhileTheIconsFollowTheLoginAndTheNetwork()
        {
            // Console output is captured through a synchronized writer, because other threads
            // write to it while the test reads.
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                OnTerminal(main =>
                {
                var strip = uiMain.MessageBar.Controls.OfType<StatusStrip>().Single();
                var icons = strip.Items.OfType<ToolStripButton>().Select(b => b.Tag).OfType<StatusNotifyIcon>().ToArray();
                // The icons are taken by their position in the strip, and a non-null OverlayIcon
                // is what the checks read as the crossed-out state.
                StatusNotifyIcon login = icons[0], network = icons[1], battery = icons[3];
                Assert.NotNull(login.OverlayIcon);
                // The battery icon, tapped, flickers crossed out.
                strip.Items.OfType<ToolStripButton>().Single(b => b.Tag == battery).PerformClick();
                Assert.NotNull(battery.OverlayIcon);

                LogIn(main, "1234");
                Assert.Null(login.OverlayIcon);
                m_server.Drop("message", "<out pr=\"msgtruck\"><txt>Call the office</txt></out>");
                using (new DialogAnswerer())
                    SendUntil(() => strip.Items.Count > 0 && strip.Items[0].Text == "Message from Dispatcher: Call the office" && network.OverlayIcon == null);
                // The speech comes on its own after the status bar shows the message.
                SendUntil(() => console.ToString().Contains("Cydelio speech: New Message from Dispatcher: Call the office."));
                var colours = new HashSet<System.Drawing.Color>();
                // Back colours are sampled 30 times, 50 ms apart (about 1.5 s). The flicker must
                // show exactly two colours, yellow and the bar's own.
                for (int i = 0; i < 30; i++)
                {
                    colours.Add(strip.Items[0].BackColor);
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
                Assert.Equal(new[] { System.Drawing.Color.Yellow, uiMain.MessageBar.BackColor }, colours.OrderBy(c => c == System.Drawing.Color.Yellow ? 0 : 1));

                // The driver writes to the office while the server does not answer.
                m_server.Dispose();
                string error = "";
                // Add succeeds even while the server is down.
                Assert.True(rqMsgDispatch.Add("__CUSTOM", "Running late", ref error));
                // The GPS thread is fired on each round as well, until the network icon is crossed
                // out.
                SendUntil(() => { tThreads.GPSThread.FireNow = true; return network.OverlayIcon != null; });
                uiMain.FireLogOff(false);
                Assert.NotNull(login.OverlayIcon);
                });
            }
            finally
            {
                // The console is restored even when a check fails.
                Console.SetOut(stdout);
            }
        }
    }
}
