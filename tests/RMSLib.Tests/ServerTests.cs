/*
 * These tests drive the terminal's requests against a local QueueServer. The server records each
 * request it receives, Find returns them by process name, and Drop places a reply file in its
 * inbox for the terminal to collect. Each test gets a new instance: the constructor points the
 * queue and image URLs at that server, switches GPS off and clears the session and queue, and
 * Dispose stops the background threads and puts the main form back. DialogAnswerer clicks through
 * the message and list dialogs the code raises, taking its answers in order. SendNow starts the
 * threads and keeps asking the queue thread to send until the server holds enough requests of a
 * process. WaitFor pumps Windows messages while it polls, so invokes and dialogs aimed at the test
 * thread can still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GenLib;
using GenLib.Forms;
using GenLib.Periphery.Scale;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppRequests;
using RMSLib.AppResponses;
using RmsQueueServer;
using Xunit;

namespace RMSLib.Tests
{
    /// <summary>
    /// Answers the touch dialogs as they come up, on whatever thread shows them: the next answer is
    /// the button (or, in a list, the item) to pick; a message with only OK is acknowledged.
    /// </summary>
    sealed class DialogAnswerer : IDisposable
    {
        /// <summary>
        /// Answers are used in the order that dialogs needing a choice appear; a message with a
        /// single button uses none.
        /// </summary>
        readonly Queue<string> m_answers;
        readonly Thread m_thread;
        /// <summary>
        /// Volatile, so the polling thread sees the stop that Dispose writes.
        /// </summary>
        volatile bool m_stop;
        /// <summary>
        /// Collects each dialog's label text. It is filled on the dialogs' own thread, hence the
        /// lock.
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        public DialogAnswerer(params string[] answers)
        {
            m_answers = new Queue<string>(answers);
            m_thread = new Thread(Run) { IsBackground = true };
            m_thread.Start();
        }

        /// <summary>
        /// Walks the control tree depth first, so buttons and labels inside nested containers are
        /// found too.
        /// </summary>
        static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in All(child)) yield return d;
            }
        }

        void Run()
        {
            var handled = new HashSet<Form>();
            while (!m_stop)
            {
                Thread.Sleep(100);
                Form[] forms;
                // OpenForms can change while it is being enumerated, which throws; the loop then
                // simply tries again on the next tick.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                // The handled set keeps a visible form from being queued a second time before its
                // first invoke has run.
                foreach (Form form in forms.Where(f => (f is fWCEMessage || f is fWCEList) && f.Visible && !handled.Contains(f)))
                {
                    handled.Add(form);
                    // The clicks must run on the thread that owns the form, so they are posted to
                    // it.
                    form.BeginInvoke((Action)(() =>
                    {
                        var buttons = All(form).OfType<Button>().Where(b => b.Visible).ToList();
                        lock (Seen) Seen.Add(string.Join(" ", All(form).OfType<Label>().Select(l => l.Text)));
                        if (form is fWCEList list)
                        {
                            string item = m_answers.Dequeue();
                            // Picks the first item whose text starts with the answer; if none
                            // matches, FindIndex gives -1 and no item is selected.
                            list.lbMain.SelectedIndex = list.lbMain.Items.Cast<object>().ToList().FindIndex(i => list.lbMain.GetItemText(i).StartsWith(item));
                            buttons.First(b => b.Text == "Accept").PerformClick();
                        }
                        else if (buttons.Count == 1)
                            buttons[0].PerformClick();
                        else
                        {
                            string answer = m_answers.Dequeue();
                            buttons.First(b => b.Text == answer).PerformClick();
                        }
                        // Removed once answered, so the same form instance shown again is answered
                        // again.
                        handled.Remove(form);
                    }));
                }
            }
        }

        public void Dispose()
        {
            m_stop = true;
            // The loop ends within about one 100 ms sleep after m_stop is set.
            m_thread.Join();
        }
    }

    /// <summary>
    /// The terminal against the RMS queue server stand-in: login, the run download, job updates,
    /// GPS, dispatch, queue upload and resume, photos.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a server that has
        /// seen no requests.
        /// </summary>
        readonly QueueServer m_server = new QueueServer();
        // The terminal's main form of another test class, if any: these tests run without it.
        readonly Form m_mainForm = GenLib.Forms.Main.MainForm;

        public ServerTests()
        {
            // The tests run without a main form; the one saved above is restored in Dispose.
            GenLib.Forms.Main.MainForm = null;
            Config.Vars.QueueUrl = m_server.QueueUrl;
            Config.Vars.QueueSyncUrl = m_server.QueueUrl;
            Config.Vars.ImageUploadURL = m_server.ImageUrl;
            Config.Vars.ImageDownloadURL = m_server.ImageUrl;
            Config.Vars.GPSCom = "NONE";
            Config.Vars.QueueMaxTries = 3;
            // A registered device id; the refusal test switches to an unknown one and back.
            Device.DeviceId = "MDT-0001";
            GenLib.Environment.MainAssembly = typeof(ServerTests).Assembly;
            AppConfig.AppType = AppConfig.AppTypeEnum.Regular;
            aSession.Clear(true);
            tQueue.ClearQueue(true);
        }

        public void Dispose()
        {
            // Threads are stopped before the server goes away, so no send is in flight against a
            // closed server.
            aThreads.Stop();
            m_server.Dispose();
            aSession.Clear(true);
            tQueue.ClearQueue(true);
            GenLib.Forms.Main.MainForm = m_mainForm;
        }

        static void WaitFor(Func<bool> condition, int ms = 20000)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to ms milliseconds, 20 s by default. The final assert
            // checks the condition once more, so a late success still passes.
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                Thread.Sleep(50);
                Application.DoEvents();
            }
            Assert.True(condition(), "timed out");
        }

        static string Login(string driver, string pin, string truck = "T21")
        {
            bool upgraded = false;
            string error = "";
            // The "1000" is the odometer, which reaches the server as Odom. A successful login
            // must leave the error empty, and a refused one must fill it.
            bool ok = rqLogin.RProcess(driver, truck, "1000", pin, DateTime.MinValue, 0, true, ref upgraded, ref error);
            Assert.Equal(ok, error == "");
            return error;
        }

        /// <summary>
        /// Sends the queue now, as the queue thread does when asked to.
        /// </summary>
        void SendNow(string process, int count = 1, int ms = 20000)
        {
            aThreads.Start();
            WaitFor(() =>
            {
                // The fire flag is set on every poll rather than once, so sends keep being
                // requested until count requests of the process have arrived.
                tThreads.QueueThread.FireNow = true;
                return m_server.Find(process).Count >= count;
            }, ms);
        }

        static dStopsRow Job(string number)
        {
            return AppVars.dataStops.FindStop(number);
        }

        static string Row(string job, string name, int line)
        {
            // A minimal stop row: one container, service D1, waste GEN, at the given route line.
            return "<row><job_number>" + job + "</job_number><name>" + name + "</name><address_1>1 Quay St</address_1><city>Northside</city>" +
                "<route_line>" + line + "</route_line><containers>1</containers><serv_type>D1</serv_type><waste_type>GEN</waste_type></row>";
        }

        [Fact]
        public void LoginIsRefusedWithTheServersTextsThenDownloadsTheRunAndLogsOff()
        {
            Assert.Equal("Not able to log on, Driver Id and/or password not matching (CODE:001)", Login("101", "9999"));
            Assert.Equal("Not able to log on, Driver Id and/or password not matching (CODE:001)", Login("555", "1234"));
            // An unknown truck is refused with its own text.
            Assert.Equal("No master record for this truck number (CODE:004)", Login("101", "1234", "T99"));
            Device.DeviceId = "MDT-0404";
            // A device the server does not know is refused before the driver is checked.
            Assert.Equal("Device Id hasn't been registered on Dalvaria. (CODE:999)", Login("101", "1234"));
            Device.DeviceId = "MDT-0001";
            // None of the refused attempts may leave a session behind.
            Assert.False(aSession.HasActiveSession);

            Assert.Equal("", Login("101", "1234"));
            Assert.True(aSession.HasActiveSession);
            Assert.Equal(32, aSession.SessionKey.Length);
            Assert.Equal(new[] { "101", "T21", "R1", "1", "5001" },
                new[] { aSession.DriverID, aSession.TruckNumber, aSession.RouteNumber, aSession.ShiftNumber, aSession.JobNumber });
            // The GPS and queue intervals are expected to take the values of the login reply.
            Assert.Equal(10, Config.Vars.GPSInterval);
            Assert.Equal(60, Config.Vars.QueueInterval);
            var login = m_server.Find("login").Last();
            // "_App" carries "R" for the Regular app type set in the constructor.
            Assert.Equal(new[] { "1234", "1000", "R" }, new[] { login["PIN"], login["Odom"], login["_App"] });

            // The run: codes, route tips and sections, stops.
            Assert.Equal("4711", dStaticList.CRC);
            // The code tables come with the run; the CRC is kept so the tables can be matched on a
            // later login.
            Assert.Equal(2, dStaticList.DataSet.Tables["wastetypes"].Rows.Count);
            Assert.Equal(new[] { "TIP1", "TIP2" }, AppVars.dataTipLocations.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => r["VendorNumber"].ToString()));
            Assert.Equal("Northside", AppVars.dataSections.DataTable.Rows[0]["Description"]);
            Assert.Equal(3, AppVars.dataStops.DataTable.Rows.Count);
            Assert.Equal("Bell Cafe", AppVars.dataStops.FindStop("10458").CustName);

            // Log off sends the rest of the queue with the session's key.
            string error = "", key = aSession.SessionKey;
            Assert.True(rqMsgDispatch.Add("__CUSTOM", "Running late", ref error));
            // "1080" is the odometer at log off.
            rqLogoff.Process("1080", false, ref error);
            var logoff = m_server.Find("logoff").Single();
            Assert.Equal(new[] { "1080", "F", key }, new[] { logoff["Odom"], logoff["NotEmp"], logoff.Session });
            // The message queued before log off has reached the server by the time Process
            // returns.
            Assert.Equal("Running late", m_server.Find("msgdisp").Single()["Txt"]);
            Assert.False(aSession.HasLoggedIn);
        }

        [Fact]
        public void BulkLoginWithSeveralRoutesLetsTheDriverChoose()
        {
            AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
            bool upgraded = false;
            string error = "";
            // The route list dialog is answered with R2.
            using (new DialogAnswerer("R2"))
                Assert.True(rqLogin.BProcess("102", "T22", "2000", "4321", true, ref upgraded, ref error), error);
            var logins = m_server.Find("login");
            // The first login goes out without a route; after the choice the login is sent again
            // carrying R2.
            Assert.Equal(new string[] { null, "R2" }, logins.Select(l => l["RteNo"]));
            Assert.Equal(new[] { "R2", "2" }, new[] { aSession.RouteNumber, aSession.ShiftNumber });
            Assert.Equal("Dune Motors", Job("20501").CustName);
            // Only the chosen route's jobs are loaded.
            Assert.Null(Job("10457"));

            // Completed, reopened and completed again after the first completion is acknowledged,
            // the job sends its completion again.
            Job("20501").BulkJobComplete();
            SendNow("job");
            WaitFor(() =>
            {
                // Clone copies only the table's columns; CopyRequests then fills in the queued
                // rows.
                var queue = tQueue.RequestQTable.Clone();
                tQueue.CopyRequests(ref queue);
                // Waits until the first completion is acknowledged, so that the reopen and second
                // completion follow it.
                return queue.Select("process='job' AND ack=false").Length == 0;
            });
            Job("20501").BulkJobFailedOrCompletedClear();
            Job("20501").BulkJobComplete();
            SendNow("job", 3);
            // Clearing sends status "P" between the two completions, making three job requests.
            Assert.Equal(new[] { "C", "P", "C" }, m_server.Find("job").Select(j => j["Stat"]));
        }

        [Fact]
        public void JobUpdatesAndEventsReachTheServer()
        {
            Login("101", "1234");
            RunTests.ShowList(AppVars.RStopsList, 2, 2);
            RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
            string error = "";

            Job("10457").RStopServiced();
            Job("10458").RStopFailed();
            Assert.True(Job("10458").RMakeCorrection());
            // A detached copy of job 10459's row gives the new job its fields; the server gets it
            // with number 900 and the copy's customer name.
            var row = AppVars.dataStops.DataTable.NewRow();
            row.ItemArray = Job("10459").DataRow.ItemArray;
            rqAddJob.Process(new dStopsRow(row), "New", 0);
            Assert.True(rqBins.Add("", "D7", "SK-100", "660L", true, false, false, ref error));
            // A tip without a docket number is refused.
            Assert.False(rqTip.Save("TIP1", "GEN,T", "12000", "8000", "4000", "", "", "1010", "", ref error));
            Assert.Equal("Please enter the docket number", error);
            Assert.True(rqTip.Save("TIP1", "GEN,T", "12000", "8000", "4000", "D-77", "1", "1010", "", ref error), error);
            // A fuel stop without a receipt number is refused.
            Assert.False(rqFuel.Add("F1", "1020", "50", "", "40", "1", "", ref error));
            Assert.Equal("Please enter the fuel receipt number", error);
            Assert.True(rqFuel.Add("F1", "1020", "50", "R-9", "40", "1", "", ref error), error);
            Assert.True(rqMsgDispatch.Add("__CUSTOM", "Gate locked", ref error));
            Assert.True(rqNote.AddJobNote("10459", "Bin damaged", ref error), error);
            rqArmlift.Add();
            rqWeight.Add(new WeightData(1234.5f));
            var bin = Job("10459").Bins[0];
            // The lifted bin's job number is set before it is queued, so the request carries it as
            // JobNum.
            bin.JobNumber = "10459";
            rqBinLifted.Add(bin);
            rqResponse.Add("10457", "job", "A");
            rqError.Add("SV1", "10459", "RJ1");

            // Waits for the error request, the last one queued; the assertions expect every
            // earlier request to be on the server by then.
            SendNow("error");
            Assert.Equal(new[] { "10457", "C" }, new[] { m_server.Find("job")[0]["JobNo"], m_server.Find("job")[0]["Stat"] });
            Assert.Equal(new[] { "10458", "F" }, new[] { m_server.Find("job")[1]["JobNo"], m_server.Find("job")[1]["Stat"] });
            Assert.Equal("10458", m_server.Find("jobc").Single()["JobNo"]);
            Assert.Equal(new[] { "900", "Corner Store" }, new[] { m_server.Find("addjob").Single()["JobNo"], m_server.Find("addjob").Single()["Name"] });
            Assert.Equal(new[] { "SK-100", "T" }, new[] { m_server.Find("bins").Single()["SerNo"], m_server.Find("bins").Single()["BOn"] });
            Assert.Equal(new[] { "D-77", "TIP1", "GEN", "T" }, new[] { m_server.Find("tip").Single()["DockNo"], m_server.Find("tip").Single()["VendId"], m_server.Find("tip").Single()["WstTp"], m_server.Find("tip").Single()["UOM"] });
            Assert.Single(m_server.Find("fuel"));
            Assert.Equal("Gate locked", m_server.Find("msgdisp").Single()["Txt"]);
            Assert.Single(m_server.Find("note"));
            Assert.Single(m_server.Find("armlift"));
            // The weight is sent with three decimals.
            Assert.Equal("1234.500", m_server.Find("weight").Single()["Weight"]);
            Assert.Equal(new[] { "10459", "TAG-C" }, new[] { m_server.Find("binLifted").Single()["JobNum"], m_server.Find("binLifted").Single()["RFID"] });
            Assert.Equal(new[] { "10457", "job", "A" }, new[] { m_server.Find("response").Single()["Id"], m_server.Find("response").Single()["Nm"], m_server.Find("response").Single()["Cd"] });
            Assert.Equal(new[] { "SV1", "10459", "RJ1" }, new[] { m_server.Find("error").Single()["QID"], m_server.Find("error").Single()["ItemId"], m_server.Find("error").Single()["Err"] });
            // Every request except login and ack carries the session key.
            Assert.All(m_server.Requests.Where(r => r.Process != "login" && r.Process != "ack"), r => Assert.Equal(aSession.SessionKey, r.Session));
        }

        static string Nmea(string body)
        {
            int sum = 0;
            // NMEA checksum: the XOR of every character between "$" and "*", written as two hex
            // digits. For the body "A" it is 0x41, giving "$A*41".
            foreach (char c in body) sum ^= c;
            return string.Format("${0}*{1:X2}\r\n", body, sum);
        }

        [Fact]
        public void GpsIsReportedAtItsIntervalAndFillsTheWaitingRequests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rms-gps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string port = Path.Combine(dir, "port"), receiver = Path.Combine(dir, "receiver");
            // An external process links two pseudo-terminals: the GPS reads from port while the
            // feeder writes to receiver.
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={receiver}") { UseShellExecute = false });
            bool feeding = true;
            try
            {
                WaitFor(() => File.Exists(port) && File.Exists(receiver));
                Config.Vars.MTDataShellEnabled = false;
                Config.Vars.GPSCom = port;
                Config.Vars.GPSBaud = "4800";
                Device.Peripheries.GPS.Connect();
                // The truck stands at 33.86 S, 151.2 E; the receiver sends a fix every second.
                var feeder = new Thread(() =>
                {
                    // A buffer of one byte, so each sentence reaches the terminal as soon as it is
                    // written.
                    using (var device = new FileStream(receiver, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                        while (feeding)
                        {
                            DateTime t = DateTime.UtcNow;
                            // 3351.6000 means 33 degrees 51.6 minutes, 33 + 51.6/60 = 33.86 S.
                            // 15112.0000 is 151 + 12/60 = 151.2 E.
                            byte[] b = System.Text.Encoding.ASCII.GetBytes(Nmea($"GPGGA,{t:HHmmss},3351.6000,S,15112.0000,E,1,07,1.0,35.0,M,,,,") +
                                Nmea($"GPRMC,{t:HHmmss},A,3351.6000,S,15112.0000,E,0.0,0.0,{t:ddMMyy},,"));
                            device.Write(b, 0, b.Length);
                            device.Flush();
                            Thread.Sleep(1000);
                        }
                }) { IsBackground = true };
                feeder.Start();
                // Login waits for a fix, so the requests that follow carry a position.
                WaitFor(() => Device.Peripheries.GPS.Location.IsFixed);

                Login("101", "1234");
                string error = "";
                Assert.True(rqNote.AddJobNote("10457", "Bin damaged", ref error));
                SendNow("note");
                // The G field holds longitude then latitude, with south as a negative value.
                Assert.Contains("_151.200000_-33.860000_", m_server.Find("note").Single()["G"]);
                // Two GPS reports at a 10 s interval need more time than the 20 s default.
                SendNow("gps", 2, 30000);
                var gps = m_server.Find("gps");
                Assert.Contains("_151.200000_-33.860000_", gps[1]["G"]);
                // Queued a GPS interval apart (queue ids begin with the time, yyMMddHHmmss).
                Func<RmsRequest, DateTime> queued = r => DateTime.ParseExact(r.QueueId.Substring(0, 12), "yyMMddHHmmss", null);
                // Queue ids have second resolution, so a 10 s interval is accepted anywhere from 9
                // to 12 s.
                Assert.InRange((queued(gps[1]) - queued(gps[0])).TotalSeconds, 9, 12);
            }
            finally
            {
                // Stops the feeder loop before the pseudo-terminals are removed.
                feeding = false;
                aThreads.Stop();
                Device.Peripheries.GPS.Disconnect();
                Config.Vars.GPSCom = "NONE";
                if (!socat.HasExited) socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DispatchedJobsAreAcceptedOrRejectedJobsRemovedAndMessagesSpoken()
        {
            Login("101", "1234");
            RunTests.ShowList(AppVars.RStopsList, 2, 2);
            RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
            // Three replies wait in the inbox: two dispatched jobs that ask for an answer, a
            // removal of 10459, and a message for the truck.
            m_server.Drop("jobs", "<out pr=\"job\" Ask=\"Y\"><stoplist>" + Row("20601", "Fig Bakery", 12) + Row("20602", "Gum Hotel", 13) + "</stoplist></out>");
            m_server.Drop("removal", "<out pr=\"rjob\" JobNo=\"10459\" />");
            m_server.Drop("message", "<out pr=\"msgtruck\"><txt>Call the office</txt></out>");
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            // The spoken text is written to the console from another thread, so the capture is
            // synchronized.
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                // The two job dialogs are answered in order: ACCEPT for 20601, REJECT for 20602.
                using (var dialogs = new DialogAnswerer("ACCEPT", "REJECT"))
                    SendNow("response", 3);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Equal(new[] { "rjob 10459 A", "job 20601 Y", "job 20602 N" },
                m_server.Find("response").Select(r => r["Nm"] + " " + r["Id"] + " " + r["Cd"]));
            Assert.Equal("Fig Bakery", Job("20601").CustName);
            Assert.Null(Job("20602"));
            Assert.Null(Job("10459"));
            Assert.Equal("Call the office", AppVars.dataMsgTruck.DataTable.Rows[0]["MsgText"]);
            Assert.Contains("Cydelio speech: New Message from Dispatcher: Call the office.", console.ToString());
            // Every dropped reply has been taken from the inbox.
            Assert.Empty(Directory.GetFiles(m_server.Inbox));

            // A dispatch with no jobs is reported back as error DJ1.
            m_server.Drop("nojobs", "<out pr=\"job\" Ask=\"N\" />");
            SendNow("error");
            var error = m_server.Find("error").Single();
            Assert.Equal(new[] { "", "DJ1" }, new[] { error["ItemId"], error["Err"] });
        }

        [Fact]
        public void AnOldQueueIsUploadedOrMovedBeforeANewSession()
        {
            Login("101", "1234");
            string old = aSession.SessionKey;
            rqResponse.Add("10457", "job", "A");
            // The terminal starts again with the request of the old session still queued.
            aSession.HasActiveSession = aSession.HasLoggedIn = false;
            aSession.SessionKey = tQueue.SessionKey = "";

            Assert.Equal("", Login("101", "1234"));
            // Before the new session starts, the old request and an endq marker go out under the
            // old key.
            Assert.Equal(new[] { old, old }, new[] { m_server.Find("response").Single().Session, m_server.Find("endq").Single().Session });
            // The first Login call and this one together produce three login requests.
            Assert.Equal(3, m_server.Find("login").Count);
            Assert.NotEqual(old, aSession.SessionKey);
            Assert.Equal(0, tQueue.RequestCountWithSessionKey);

            // The server asks for the queue to be moved aside: it is archived.
            File.WriteAllText(Path.Combine(m_server.WorkFolder, "qmove"), "");
            Assert.Equal("", Login("101", "1234"));
            Assert.Equal(5, m_server.Find("login").Count);
            // The queue moved aside is archived as a q_*.xml.txt file under the data path.
            Assert.NotEmpty(Directory.GetFiles(GenLib.Utils.General.DataPath, "q_*.xml.txt"));
        }

        [Fact]
        public void TheSessionResumesAfterARestart()
        {
            Login("101", "1234");
            RunTests.ShowList(AppVars.RStopsList, 2, 2);
            RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
            Job("10457").RStopServiced();
            // Saved before memory is wiped, so Restore has a session and run to read back.
            aSession.SaveSession();
            string key = aSession.SessionKey;
            // A restart: the session and the run are gone from memory.
            aSession.SessionKey = aSession.DriverID = "";
            AppVars.dataStops.DataTable.Clear();

            // Restore reloads the key, the driver, the route and the job states, including the
            // completion of 10457.
            Assert.True(aSession.Restore());
            Assert.True(aSession.CanResume);
            Assert.Equal(new[] { key, "101", "R1" }, new[] { aSession.SessionKey, aSession.DriverID, aSession.RouteNumber });
            Assert.Equal("C", Job("10457").JobStatus);
            aSession.SetQueue();
            // The queue is reattached and the session marked active, so the new completion is
            // sent.
            aSession.HasActiveSession = true;
            Job("10458").RStopServiced();
            SendNow("job", 2);
            // Both completions, from before and after the restart, go out under the restored key.
            Assert.All(m_server.Find("job"), r => Assert.Equal(key, r.Session));
        }

        [Fact]
        public void PhotosAreRegisteredWithThumbnailsUploadedAndDownloadedBack()
        {
            Config.Vars.ImageCaptureEnabled = true;
            Config.Vars.ImageMaxTries = 3;
            Config.Vars.ImageTimeout = 15;
            Config.Vars.GPSInterval = 1;
            Device.DeviceId = "MDT-0001";
            string dir = Path.Combine(Path.GetTempPath(), "rms-photos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string photo = Path.Combine(dir, "shot.jpg");
            using (var bmp = new System.Drawing.Bitmap(200, 100))
                bmp.Save(photo, System.Drawing.Imaging.ImageFormat.Jpeg);
            // Each call opens a FileManager on the same store folder, so a new one reads the
            // register the last one saved.
            Func<FileManager> open = () => new FileManager(Path.Combine(dir, "store"), 1000000, m_server.ImageUrl, m_server.ImageUrl, GenLib.Configuration.ImageUploadDestination.DalvariaServer);
            var files = open();

            files.UploadAsync(photo, "10457-1", "Photo", new System.Collections.Hashtable { { "JobNo", "10457" } });
            // Uploading the same key twice registers only one image.
            files.UploadAsync(photo, "10457-1", "Photo", new System.Collections.Hashtable { { "JobNo", "10457" } });
            Assert.Single(files.GetImages("10457-").Images);
            using (var thumb = new System.Drawing.Bitmap(new MemoryStream((byte[])files.GetDataByJobNum("10457")[0]["thumb"])))
                Assert.Equal(new System.Drawing.Size(50, 50), thumb.Size);
            // The highest number after the "10457-" prefix is 1.
            Assert.Equal(1, files.GetHighestExtra("10457-"));
            string other = Path.Combine(dir, "other.jpg");
            using (var bmp = new System.Drawing.Bitmap(100, 50))
                bmp.Save(other, System.Drawing.Imaging.ImageFormat.Jpeg);
            files.UploadAsync(other, "10457_2", "Photo", new System.Collections.Hashtable { { "JobNo", "10457" } });
            // A restart: the queue is built again from the register's stored parameters.
            files = open();
            try
            {
                files.StartUploadDownload();
                // Waits for both uploads and for every row's upload flag to be cleared.
                WaitFor(() => m_server.Find("Job-Image-Capture").Count == 2 && files.GetDataByJobNum("10457").All(r => r["upload"].ToString() == "False"));
                var upload = m_server.Find("Job-Image-Capture").Single(u => u["UniqueKey"] == "10457-1");
                Assert.Equal(new[] { "10457", "10457-1.jpg", "MDT-0001" }, new[] { upload["JobNo"], upload["DocName"], upload["Mdt"] });
                // The server holds a byte-for-byte copy under the key with ".jpg" added.
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(m_server.WorkFolder, "images", "10457-1.jpg")));
                Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(Path.Combine(m_server.WorkFolder, "images", "10457_2.jpg")));

                // Each row flagged for download gets its own file back.
                var rows = files.GetDataByJobNum("10457");
                foreach (var row in rows)
                {
                    // Deleting the local file and setting the download flag makes the manager
                    // fetch it again.
                    File.Delete(row["filename"].ToString());
                    row["download"] = "True";
                }
                // Each row's flag is cleared once its file is back.
                WaitFor(() => rows.All(r => r["download"].ToString() == "False"));
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(rows[0]["filename"].ToString()));
                Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(rows[1]["filename"].ToString()));
            }
            finally
            {
                // Stopped even on failure, so no transfer keeps running after the test.
                files.StopUploadDownload();
            }
            // Downloads do not upload again, so the count stays at two.
            Assert.Equal(2, m_server.Find("Job-Image-Capture").Count);

            // A register that cannot be read is kept when the empty one that replaces it is saved.
            File.Delete(Path.Combine(dir, "store", "Register.xsd.txt"));
            files = open();
            files.UploadAsync(photo, "10458-1", "Photo", new System.Collections.Hashtable { { "JobNo", "10458" } });
            // Saving the empty register keeps the unreadable one as a ".bad" file, which still
            // names 10457_2.
            Assert.Contains("10457_2", File.ReadAllText(Path.Combine(dir, "store", "Register.xml.txt.bad")));
        }
    }
}
