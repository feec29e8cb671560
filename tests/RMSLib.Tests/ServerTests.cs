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
        readonly Queue<string> m_answers;
        readonly Thread m_thread;
        volatile bool m_stop;
        public readonly List<string> Seen = new List<string>();

        public DialogAnswerer(params string[] answers)
        {
            m_answers = new Queue<string>(answers);
            m_thread = new Thread(Run) { IsBackground = true };
            m_thread.Start();
        }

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
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { continue; }
                foreach (Form form in forms.Where(f => (f is fWCEMessage || f is fWCEList) && f.Visible && !handled.Contains(f)))
                {
                    handled.Add(form);
                    form.BeginInvoke((Action)(() =>
                    {
                        var buttons = All(form).OfType<Button>().Where(b => b.Visible).ToList();
                        lock (Seen) Seen.Add(string.Join(" ", All(form).OfType<Label>().Select(l => l.Text)));
                        if (form is fWCEList list)
                        {
                            string item = m_answers.Dequeue();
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
                        handled.Remove(form);
                    }));
                }
            }
        }

        public void Dispose()
        {
            m_stop = true;
            m_thread.Join();
        }
    }

    /// <summary>
    /// The terminal against the RMS queue server stand-in: login, the run download, job updates,
    /// GPS, dispatch, queue upload and resume, photos.
    /// </summary>
    public class ServerTests : IDisposable
    {
        readonly QueueServer m_server = new QueueServer();

        public ServerTests()
        {
            Config.Vars.QueueUrl = m_server.QueueUrl;
            Config.Vars.QueueSyncUrl = m_server.QueueUrl;
            Config.Vars.ImageUploadURL = m_server.ImageUrl;
            Config.Vars.ImageDownloadURL = m_server.ImageUrl;
            Config.Vars.GPSCom = "NONE";
            Config.Vars.QueueMaxTries = 3;
            Device.DeviceId = "MDT-0001";
            GenLib.Environment.MainAssembly = typeof(ServerTests).Assembly;
            AppConfig.AppType = AppConfig.AppTypeEnum.Regular;
            aSession.Clear(true);
            tQueue.ClearQueue(true);
        }

        public void Dispose()
        {
            aThreads.Stop();
            m_server.Dispose();
            aSession.Clear(true);
            tQueue.ClearQueue(true);
        }

        static void WaitFor(Func<bool> condition, int ms = 20000)
        {
            var watch = Stopwatch.StartNew();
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
            bool ok = rqLogin.RProcess(driver, truck, "1000", pin, DateTime.MinValue, 0, true, ref upgraded, ref error);
            Assert.Equal(ok, error == "");
            return error;
        }

        /// <summary>
        /// Sends the queue now, as the queue thread does when asked to.
        /// </summary>
        void SendNow(string process, int count = 1)
        {
            aThreads.Start();
            tThreads.QueueThread.FireNow = true;
            WaitFor(() => m_server.Find(process).Count >= count);
        }

        [Fact]
        public void LoginIsRefusedWithTheServersTextsThenDownloadsTheRunAndLogsOff()
        {
            Assert.Equal("Not able to log on, Driver Id and/or password not matching (CODE:001)", Login("101", "9999"));
            Assert.Equal("Not able to log on, Driver Id and/or password not matching (CODE:001)", Login("555", "1234"));
            Assert.Equal("No master record for this truck number (CODE:004)", Login("101", "1234", "T99"));
            Device.DeviceId = "MDT-0404";
            Assert.Equal("Device Id hasn't been registered on Dalvaria. (CODE:999)", Login("101", "1234"));
            Device.DeviceId = "MDT-0001";
            Assert.False(aSession.HasActiveSession);

            Assert.Equal("", Login("101", "1234"));
            Assert.True(aSession.HasActiveSession);
            Assert.Equal(32, aSession.SessionKey.Length);
            Assert.Equal(new[] { "101", "T21", "R1", "1", "5001" },
                new[] { aSession.DriverID, aSession.TruckNumber, aSession.RouteNumber, aSession.ShiftNumber, aSession.JobNumber });
            Assert.Equal(10, Config.Vars.GPSInterval);
            Assert.Equal(60, Config.Vars.QueueInterval);
            var login = m_server.Find("login").Last();
            Assert.Equal(new[] { "1234", "1000", "R" }, new[] { login["PIN"], login["Odom"], login["_App"] });

            // The run: codes, route tips and sections, stops.
            Assert.Equal("4711", dStaticList.CRC);
            Assert.Equal(2, dStaticList.DataSet.Tables["wastetypes"].Rows.Count);
            Assert.Equal(new[] { "TIP1", "TIP2" }, AppVars.dataTipLocations.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => r["VendorNumber"].ToString()));
            Assert.Equal("Northside", AppVars.dataSections.DataTable.Rows[0]["Description"]);
            Assert.Equal(3, AppVars.dataStops.DataTable.Rows.Count);
            Assert.Equal("Bell Cafe", AppVars.dataStops.FindStop("10458").CustName);

            // Log off sends the rest of the queue with the session's key.
            string error = "", key = aSession.SessionKey;
            Assert.True(rqMsgDispatch.Add("__CUSTOM", "Running late", ref error));
            rqLogoff.Process("1080", false, ref error);
            var logoff = m_server.Find("logoff").Single();
            Assert.Equal(new[] { "1080", "F", key }, new[] { logoff["Odom"], logoff["NotEmp"], logoff.Session });
            Assert.Equal("Running late", m_server.Find("msgdisp").Single()["Txt"]);
            Assert.False(aSession.HasLoggedIn);
        }
    }
}
