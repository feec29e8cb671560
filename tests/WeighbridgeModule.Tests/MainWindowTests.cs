/*
 * Tests the program's main window in two ways. The start-up test runs the built assembly under
 * mono as separate processes that share one private HOME, drives them with xdotool, and then
 * checks the settings files left on disk. The other tests build a MainForm on the test thread
 * inside a Window. Window's timer answers and records message boxes, and its WaitFor pumps
 * messages until a condition holds or 60 seconds pass. Each in-process test opens TestSite first
 * and Window second, so Window is disposed first and can drain downloads before TestSite goes.
 * TestSite.EditJson rewrites the server's landfill.booking.json between refreshes so that the
 * server side changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GenLib.Utils;
using Newtonsoft.Json.Linq;
using WeighbridgeModule.Model;
using WeighbridgeModule.Model.DownloadManager;
using WeighbridgeModule.Repository;
using WeighbridgeModule.ViewModel;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The program's window: the first start and the single instance through the built program run as a process
    /// (typing into it with xdotool), login, ticket list, upload status, log off and diagnostics through a MainForm
    /// shown on the test's thread against the server stand-in.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void FirstStartAsksForTheSettingsCancelEndsSaveStoresThemAndALaterStartSkipsThemAndRefusesASecondInstance()
        {
            // A fresh folder per run holds HOME and both XDG folders, so the saved settings and
            // single-instance lock of one run never meet another's; the finally block deletes it.
            string home = Path.Combine(Path.GetTempPath(), "WeighbridgeStart-" + Guid.NewGuid().ToString("N"));
            // Where the program keeps Settings.xml and Installation.xml, under the XDG_CONFIG_HOME
            // that StartProgram sets.
            string data = Path.Combine(home, ".config", "DalvariaWeighbridgeModule");
            try
            {
                // With nothing saved yet, the program opens the Settings dialog first. Escape on
                // it must end the program with exit code 0 and leave no Settings.xml.
                using (Process program = StartProgram(home))
                {
                    Xdo("key", "--window", WaitForWindow(program, "Settings"), "Escape");
                    // WaitForExit returns false after 30 seconds, so a program that keeps running
                    // fails here instead of hanging the test.
                    Assert.True(program.WaitForExit(30000));
                    Assert.Equal(0, program.ExitCode);
                    Assert.False(File.Exists(Path.Combine(data, "Settings.xml")));
                }

                using (Process program = StartProgram(home))
                {
                    // The cancelled start left nothing behind, so this start shows the Settings
                    // dialog again.
                    string dialog = WaitForWindow(program, "Settings");
                    // Tab moves from the first field to the server URL. The next Tab reaches the
                    // company, sent as four shifted key presses that give "DEMO", and the last Tab
                    // reaches the site number.
                    Xdo("key", "--window", dialog, "Tab");
                    Xdo("type", "--window", dialog, "/srv/wb/");
                    Xdo("key", "--window", dialog, "Tab", "shift+d", "shift+e", "shift+m", "shift+o", "Tab");
                    Xdo("type", "--window", dialog, "400.0");
                    // Return accepts the dialog, and the main window appearing shows the settings
                    // were taken.
                    Xdo("key", "--window", dialog, "Return");
                    WaitForWindow(program, "Dalvaria Weighbridge Module");
                    Assert.True(File.Exists(Path.Combine(data, "Settings.xml")));
                    // The three typed values are read back from Installation.xml and must match in
                    // order: URL, company, site number.
                    var install = XmlFileHelper.LoadFromXml<Config.InstallationSettings>(Path.Combine(data, "Installation.xml"));
                    Assert.Equal(new[] { "/srv/wb/", "DEMO", "400.0" }, new[] { install.ServerUrl, install.Company, install.SiteNumber });

                    // A second process on the same HOME must exit on its own with code 0 while the
                    // first stays up; this is the single-instance refusal.
                    using (Process second = StartProgram(home))
                    {
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                        Assert.False(program.HasExited);
                    }
                    // Nothing closes the main window here, so the process is killed and awaited
                    // before the next start reuses the folder.
                    program.Kill();
                    program.WaitForExit();
                }

                // The write time is taken before the third start and compared after it. An
                // unchanged time shows that a start which finds saved settings goes straight to
                // the main window without rewriting Settings.xml.
                DateTime saved = File.GetLastWriteTimeUtc(Path.Combine(data, "Settings.xml"));
                using (Process program = StartProgram(home))
                {
                    WaitForWindow(program, "Dalvaria Weighbridge Module");
                    program.Kill();
                    program.WaitForExit();
                }
                Assert.Equal(saved, File.GetLastWriteTimeUtc(Path.Combine(data, "Settings.xml")));
            }
            finally
            {
                // Runs even after a failed assertion; the recursive delete removes every file the
                // runs wrote.
                if (Directory.Exists(home)) Directory.Delete(home, true);
            }
        }

        [Fact]
        public void LoginFillsTheTicketListWhichRefreshesSearchesAndSelects()
        {
            using (var site = new TestSite())
            using (var window = new Window())
            {
                MainViewModel vm = window.Login(TestSite.User, TestSite.Password);
                // After login, Device works on the very same Settings object as Program, not on a
                // copy.
                Assert.Same(Program.Settings, Device.Instance.Settings);
                DataGridView grid = window.Find<DataGridView>("gridTickets");
                // TestSite's seed data holds one ticket. WaitFor returns false after 60 seconds,
                // which fails the assertion.
                Assert.True(window.WaitFor(() => grid.Rows.Count == 1));
                Assert.Equal("Found 1 item(s).", window.Find<Label>("labWarning").Text);
                // With a single row, the view model's selection is that ticket.
                Assert.Equal("4000000000005", vm.SelectedTicketNum);

                // The server gains a second booking: a deep clone of the first with its own $id,
                // ticket number, truck, create_time and update_timestamp, so only the identifying
                // fields differ.
                TestSite.EditJson(site.ServerFolder, "landfill.booking.json", json =>
                {
                    JToken copy = json[0].DeepClone();
                    copy["$id"] = "0.LDA400|4000000000006";
                    copy["ticket_number"] = "4000000000006";
                    copy["hauler_truck_no"] = "TRK002";
                    copy["create_time"] = 39600;
                    copy["update_timestamp"] = "today-1T11:30:00";
                    ((JArray)json).Add(copy);
                });
                // The refresh must download the new booking: the grid grows to two rows, with the
                // new ticket in the first row.
                window.Find<Button>("btnRefresh").PerformClick();
                Assert.True(window.WaitFor(() => grid.Rows.Count == 2));
                Assert.Equal("4000000000006", grid.Rows[0].Cells[0].Value);

                // The search text is lower case while the truck is TRK002, so the match ignores
                // case. The warning repeats the text as typed, and the single hit becomes the
                // selection.
                window.Find<TextBox>("txtSearch").Text = "trk002";
                window.Find<Button>("btnSearch").PerformClick();
                Assert.True(window.WaitFor(() => grid.Rows.Count == 1));
                Assert.Equal("Found 1 item(s) for truck \"trk002\".", window.Find<Label>("labWarning").Text);
                Assert.Equal("4000000000006", vm.SelectedTicketNum);

                // The next session's list follows the search box, which keeps its text.
                window.Find<Button>("btnLogOff").PerformClick();
                // One pass of the message loop lets log-off finish and show the login screen
                // before Login looks for the visible LoginForm.
                Application.DoEvents();
                window.Login(TestSite.User, TestSite.Password);
                Assert.True(window.WaitFor(() => grid.Rows.Count > 0));
                // One row together with the kept text shows that the new session's first list used
                // the old search.
                Assert.Equal(new object[] { 1, "trk002" }, new object[] { grid.Rows.Count, window.Find<TextBox>("txtSearch").Text });
            }
        }

        [Fact]
        public void ARefreshKeepsALocallyChangedMasterTicketAndGivesItTheTotalsOfItsDownloadedSubTicket()
        {
            using (var site = new TestSite())
            using (var window = new Window())
            {
                MainViewModel vm = window.Login(TestSite.User, TestSite.Password);
                Assert.True(window.WaitFor(() => window.Find<DataGridView>("gridTickets").Rows.Count == 1));
                // Downloads are drained and the first automatic upload pass is awaited before
                // automatic uploads are switched off. The local change made next therefore stays
                // unsent when the refresh runs.
                window.WaitForDownloads();
                TestSite.WaitForFirstUploadPass(vm.Session);
                vm.Session.AutoUploadModifiedTickets = false;
                // The master's PO number is changed and saved locally without validation, which
                // makes it a locally modified ticket.
                Ticket master = vm.LoadTicketDetails("4000000000005");
                master.PONumber = "PO-LOCAL";
                vm.Session.SaveTicketWithoutChecking(master);

                // Meanwhile the server changed the master and has a sub-ticket of it.
                TestSite.EditJson(site.ServerFolder, "landfill.booking.json", json =>
                {
                    // A newer update_timestamp makes the refresh treat the master as changed on
                    // the server. The added booking names the master in MasterTicketNumber and
                    // carries total_chgs 50.
                    json[0]["update_timestamp"] = "today-1T11:30:00";
                    JToken sub = json[0].DeepClone();
                    sub["$id"] = "0.LDA400|4000000000006";
                    sub["ticket_number"] = "4000000000006";
                    sub["MasterTicketNumber"] = "4000000000005";
                    sub["total_chgs"] = 50;
                    ((JArray)json).Add(sub);
                });
                window.Find<Button>("btnRefresh").PerformClick();
                // GetTicketWithSyncStatus reads the stored ticket on each call. The master must
                // end up with SubTicketsTotalChargeExcTax 50, the sub-ticket's total_chgs, while
                // keeping the local PO-LOCAL.
                Assert.True(window.WaitFor(() => TicketRepository.GetTicketWithSyncStatus("4000000000005").SubTicketsTotalChargeExcTax == 50m));
                Assert.Equal("PO-LOCAL", TicketRepository.GetTicketWithSyncStatus("4000000000005").PONumber);
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndLeavesTheLoginUsable()
        {
            using (new TestSite())
            using (var window = new Window())
            {
                // Login returns null when the login screen stays. Its wait ends once the button is
                // enabled again and a message box has been recorded.
                Assert.Null(window.Login(TestSite.User, "wrong"));
                Assert.Contains(window.MessageBoxes, m => m.StartsWith("Login failed: Unauthorized."));
                Assert.All(new[] { "textBox1", "textBox2", "btnLogin", "btnSettings" }, name => Assert.True(window.Find<Control>(name).Enabled));
                // The ticket grid stays hidden, so no session screen was shown.
                Assert.False(window.Find<Control>("gridTickets").Visible);
            }
        }

        [Fact]
        public void TheUploadStatusLineFollowsTheSessionAndLogOffShowsItOnTheLoginScreenWhereOfflineLoginWorks()
        {
            using (var site = new TestSite())
            using (var window = new Window())
            {
                MainViewModel vm = window.Login(TestSite.User, TestSite.Password);
                // The upload status line is an item of the status strip, not a control, so it is
                // looked up through Items.
                ToolStripItem status = window.Find<StatusStrip>("statusStrip").Items["labUploadStatus"];
                Assert.Equal("No upload yet.", status.Text);
                // The new ticket is saved only after the first downloads end; then an upload pass
                // is started by hand.
                window.WaitForDownloads();
                TicketRepository.SaveTicket(vm.Session.CreateNewTicket("TRK001"));
                vm.Session.StartUploadModifiedTickets();
                // The second argument is the failure message, so a timeout shows what the line
                // said instead.
                Assert.True(window.WaitFor(() => status.Text == "Uploaded just now."), status.Text);
                // Past a day the whole hours are counted.
                vm.Session.LastUploadTimeUTC = DateTime.UtcNow.AddHours(-26).AddMinutes(-5);
                // Worked: a last upload 26 hours 5 minutes back reads "26 hours 5 min", not a
                // count of days. StartsWith allows for text after it.
                Assert.StartsWith("Uploaded 26 hours 5 min ago", vm.UploadStatusText);

                window.Find<Button>("btnLogOff").PerformClick();
                Application.DoEvents();
                // After log-off, MainForm holds a LoginForm whose PrevSession is the session just
                // left, and its status label reports on that session's uploads.
                LoginForm login = window.Form.Controls.OfType<LoginForm>().Single();
                Assert.Same(vm.Session, login.PrevSession);
                Assert.Equal("All tickets have been uploaded.", window.Find<Label>("labStatus").Text);

                // With the server unreachable, the same credentials still log in, but the token is
                // marked as authenticated offline only.
                site.MakeServerUnreachable();
                MainViewModel offline = window.Login(TestSite.User, TestSite.Password);
                Assert.True(offline.Session.Token.User.OfflineAuthenticatedOnly);
                // The list refresh then fails with this warning. The grid still shows 2 rows from
                // local storage: the seed ticket and the TRK001 ticket saved earlier.
                Assert.True(window.WaitFor(() => window.Find<Label>("labWarning").Text.StartsWith("Failed to get latest tickets from server")));
                Assert.Equal(2, window.Find<DataGridView>("gridTickets").Rows.Count);
            }
        }

        [Fact]
        public void ATicketSavedAfterAnEmptyUploadPassUploadsOnTheMinutesRefresh()
        {
            using (var site = new TestSite())
            using (var window = new Window())
            {
                MainViewModel vm = window.Login(TestSite.User, TestSite.Password);
                window.WaitForDownloads();
                // The first automatic upload pass is awaited before the ticket is saved, so that
                // pass has gone by with nothing to send and only the refresh can upload the new
                // ticket.
                TestSite.WaitForFirstUploadPass(vm.Session);
                Ticket ticket = vm.Session.CreateNewTicket("TRK001");
                TicketRepository.SaveTicket(ticket);
                // Reflection fetches the view model's private _autoRefreshTimer and invokes the
                // protected Timer.OnTick on it. This raises its Tick at once instead of after the
                // timer's interval.
                var refresh = typeof(MainViewModel).GetField("_autoRefreshTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
                typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(refresh, new object[] { EventArgs.Empty });
                // The upload has happened once the server's booking file mentions the new ticket
                // number.
                Assert.True(window.WaitFor(() => File.ReadAllText(Path.Combine(site.ServerFolder, "landfill.booking.json")).Contains(ticket.TicketNumber)));
                // Automatic uploads are switched off before the window and TestSite are disposed.
                vm.Session.AutoUploadModifiedTickets = false;
            }
        }

        [Fact]
        public void SendDiagnosticsZipsTheLogsAndTheDatabaseIntoTheDataFolder()
        {
            using (new TestSite())
            using (var window = new Window())
            {
                // A log line is written first so that the log file exists to be zipped.
                Logger.Info("MainWindowTests", "diagnostics");
                // The zip is looked for right after this call returns, so it must be written
                // within the call. The message box naming it is answered and recorded by Window's
                // timer.
                MainForm.ShowSendDiagnoForm();
                // Single fails on zero zips or on several Diagnostics_*.zip files in the data
                // folder.
                string zip = Directory.GetFiles(Program.AppDataPath, "Diagnostics_*.zip").Single();
                Assert.Contains(window.MessageBoxes, m => m.EndsWith(zip));
                using (var archive = new ZipArchive(File.OpenRead(zip)))
                    Assert.Subset(new HashSet<string>(archive.Entries.Select(e => e.FullName)), new HashSet<string> { "Logs/log.txt", Program.DatabaseFilename });
                // The zip is deleted so that a later run's Single finds only its own zip.
                File.Delete(zip);
            }
        }

        /// <summary>
        /// A MainForm on this thread with the Windows Forms context that Program.Main's message loop gives it; message
        /// boxes are answered Yes (or OK) and recorded as "caption: text".
        /// </summary>
        private sealed class Window : IDisposable
        {
            /// <summary>
            /// The form under test; Dispose closes and disposes it.
            /// </summary>
            public readonly MainForm Form;
            /// <summary>
            /// Every message box seen, as "caption: text", in the order they were answered.
            /// </summary>
            public readonly List<string> MessageBoxes = new List<string>();
            /// <summary>
            /// Field initialisers run before the constructor body, so this is the context the test
            /// thread had before TakeWindowsFormsContext; Dispose puts it back.
            /// </summary>
            private readonly SynchronizationContext _testContext = SynchronizationContext.Current;
            /// <summary>
            /// A Windows Forms timer ticks on this thread only while messages are pumped. That
            /// includes the modal loop a message box runs, so boxes are answered even while the
            /// code that showed them waits.
            /// </summary>
            private readonly System.Windows.Forms.Timer _answer = new System.Windows.Forms.Timer { Interval = 50 };
            /// <summary>
            /// Set by Login, and null after a failed login; WaitForDownloads and Dispose use it.
            /// </summary>
            private MainViewModel _vm;

            public Window()
            {
                // Both TestSite calls come before the timer and the form are created, so the form
                // is built under the Windows Forms context taken here.
                TestSite.TakeWindowsFormsContext();
                TestSite.ForgetUiThread();
                _answer.Tick += (s, e) =>
                {
                    // Boxes are matched by the name of their form class. ToList takes a copy, so
                    // OpenForms can change while the loop runs.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The text is read by reflection from the box form's private msgbox_text
                        // field.
                        MessageBoxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.DialogResult = DialogResult.Yes;
                    }
                };
                _answer.Start();
                Form = new MainForm();
                Form.Show();
                // One pass of the message loop lets the form finish showing its login screen.
                Application.DoEvents();
            }

            /// <summary>
            /// Logs in on the login screen; the session's view model, or null when the login screen stays.
            /// </summary>
            public MainViewModel Login(string user, string password)
            {
                // Single with Visible picks the one login screen shown, and throws if none or more
                // than one is visible.
                LoginForm login = Form.Controls.OfType<LoginForm>().Single(f => f.Visible);
                Find<TextBox>("textBox1").Text = user;
                Find<TextBox>("textBox2").Text = password;
                Find<Button>("btnLogin").PerformClick();
                // The wait ends on success (a view model), on failure (button enabled again and a
                // box recorded), or after 60 seconds.
                WaitFor(() => login.MainViewModel != null || (Find<Button>("btnLogin").Enabled && MessageBoxes.Count > 0));
                // A new session is handed to TestSite.WatchUploadPasses before the caller gets it.
                if (login.MainViewModel != null) TestSite.WatchUploadPasses(login.MainViewModel.Session);
                return _vm = login.MainViewModel;
            }

            public T Find<T>(string name) where T : Control
            {
                // Controls.Find also searches nested controls, and several may share a name;
                // ordering by Visible puts a shown one first. First throws when no control of type
                // T has the name.
                return Form.Controls.Find(name, true).OfType<T>().OrderByDescending(c => c.Visible).First();
            }

            public bool WaitFor(Func<bool> condition)
            {
                // Each round pumps messages and then sleeps 20 ms. The condition is asked once
                // more after the loop, so one met right at the deadline still counts.
                DateTime end = DateTime.Now.AddSeconds(60);
                while (!condition() && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                return condition();
            }

            /// <summary>
            /// The session's downloads go on on this thread's context, so it is pumped until they have ended.
            /// </summary>
            public void WaitForDownloads()
            {
                // Needs an earlier successful Login, since _vm is used unchecked. The wait ends
                // when no download item is Pending or Downloading.
                WaitFor(() => _vm.Session.DownloadManager.Items.All(t => t.Status != DownloadStatus.Pending && t.Status != DownloadStatus.Downloading));
            }

            public void Dispose()
            {
                // The form is closed and the answer timer stopped before downloads are drained;
                // the drain happens only when a session exists.
                Form.Close();
                Form.Dispose();
                _answer.Dispose();
                if (_vm != null) WaitForDownloads();
                // The thread's context and the TestSite UI-thread mark are restored last, after
                // the pumping the drain needed.
                SynchronizationContext.SetSynchronizationContext(_testContext);
                TestSite.ForgetUiThread();
            }
        }

        /// <summary>
        /// The built program with its data folder and single-instance lock under the given home folder.
        /// </summary>
        private static Process StartProgram(string home)
        {
            // UseShellExecute must be false for EnvironmentVariables to reach the started process.
            // The assembly path is quoted in case it contains spaces.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"") { UseShellExecute = false };
            // HOME and both XDG folders point into the test's folder, which is where the program's
            // data folder and lock end up.
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        private static string WaitForWindow(Process program, string title)
        {
            // xdotool search --sync waits for a visible window whose name matches the anchored
            // pattern exactly. It may print several IDs, one per line, and the first is used; if
            // Xdo's 60-second timeout ends the search, the result is empty.
            string window = Xdo("search", "--sync", "--onlyvisible", "--name", "^" + title + "$").Split('\n')[0];
            // Checked after the search, so a program that exited instead of showing the window
            // fails here.
            Assert.False(program.HasExited);
            Thread.Sleep(1000);
            return window;
        }

        private static string Xdo(params string[] args)
        {
            // Each argument is wrapped in double quotes, and timeout ends xdotool after 60
            // seconds.
            var start = new ProcessStartInfo("timeout", "60 xdotool " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process xdo = Process.Start(start))
            {
                // Standard error is read asynchronously and dropped, so a full error pipe cannot
                // block xdotool while standard output is read to its end.
                xdo.ErrorDataReceived += (s, e) => { };
                xdo.BeginErrorReadLine();
                string output = xdo.StandardOutput.ReadToEnd();
                xdo.WaitForExit();
                // Trimmed so that a returned window ID carries no trailing newline.
                return output.Trim();
            }
        }
    }
}
