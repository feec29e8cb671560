/*
 * Drives the RMS terminal end to end through its real peripheral code: a simulated Alien reader on
 * a free loopback port, a keyboard arm-lift switch fed synthetic key messages, and a scale and GPS
 * receiver fed text through socat pseudo-terminals. Each test sets up on the terminal's UI thread
 * via OnTerminal, which applies Settings and restarts the peripherals. The test then waits on its
 * own thread with WaitFor while the devices write. Results are read from the request queue through
 * Queued, and Barrier lets posted UI work finish before asserting on run data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GenLib;
using GenLib.Configuration;
using GenLib.Periphery;
using GenLib.Periphery.Rfid;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppUI;
using Xunit;

namespace RMSLib.Tests
{
    /// <summary>
    /// The terminal's bin collection and under-body weight reports on its peripherals: an Alien
    /// reader stand-in, the keyboard arm-lift switch, a scale and a GPS receiver on socat ptys.
    /// </summary>
    public class BinCollectionTests
    {
        /// <summary>
        /// A socat pty pair: the terminal opens Port, the test writes the device's output.
        /// </summary>
        sealed class Pty : IDisposable
        {
            /// <summary>
            /// A GUID-named folder per instance keeps the link names of pairs open at the same time
            /// apart.
            /// </summary>
            readonly string m_dir = Path.Combine(Path.GetTempPath(), "rms-pty-" + Guid.NewGuid().ToString("N"));
            readonly Process m_socat;
            FileStream m_device;

            public Pty()
            {
                Directory.CreateDirectory(m_dir);
                // socat links two raw pseudo-terminals without echo, so bytes written to Device
                // arrive unchanged at Port, and both links live under m_dir.
                m_socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Device}") { UseShellExecute = false });
                // The links exist only once socat has set them up, so the constructor waits for
                // both before anyone opens Port.
                WaitFor(() => File.Exists(Port) && File.Exists(Device));
            }

            public string Port => Path.Combine(m_dir, "port");
            string Device => Path.Combine(m_dir, "device");

            public void Write(string text)
            {
                // Opened on the first write; the one-byte buffer and the Flush below hand each
                // write to socat at once.
                if (m_device == null) m_device = new FileStream(Device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                byte[] b = Encoding.ASCII.GetBytes(text);
                m_device.Write(b, 0, b.Length);
                m_device.Flush();
            }

            public void Dispose()
            {
                m_device?.Dispose();
                // Kills socat only if it is still running, before the folder holding its links is
                // deleted.
                if (!m_socat.HasExited) m_socat.Kill();
                Directory.Delete(m_dir, true);
            }
        }

        static void WaitFor(Func<bool> condition, int ms = 20000, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to ms milliseconds; DoEvents pumps the test thread's
            // Windows Forms messages so events posted to it run while waiting.
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                System.Threading.Thread.Sleep(20);
                Application.DoEvents();
            }
            // Checks the condition once more after the loop and names the caller's line on a
            // timeout.
            Assert.True(condition(), "timed out at line " + line);
        }

        /// <summary>
        /// The host starts the peripherals once, when its form is built (maybe by another test, with
        /// other settings): start them again with these settings as the host does, with a bin
        /// collector of their own.
        /// </summary>
        static void StartPeripherals()
        {
            // The old collector is disposed before its field is cleared, because it cannot be
            // reached afterwards.
            AppVars.BinCollector.Dispose();
            // Clears the private static field behind AppVars.BinCollector through reflection.
            typeof(AppVars).GetField("_binCollector", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Calls the host's private static StartPeripherals.
            typeof(uiMain).GetMethod("StartPeripherals", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// Sets up on the terminal's thread and starts the peripherals there; the test then waits on
        /// its own thread, which also runs the events posted to it.
        /// </summary>
        static void OnTerminal(Action setup)
        {
            // setup runs before StartPeripherals inside the same delegate, so the peripherals
            // start with the settings it applies.
            TerminalTests.OnTerminal(main => { setup(); StartPeripherals(); });
        }

        /// <summary>
        /// Returns once the terminal's thread has finished what was posted to it before.
        /// </summary>
        static void Barrier()
        {
            // Invoke with an empty delegate returns only after the UI thread has processed the
            // messages queued ahead of it.
            uiMain.fMain.Invoke(new MethodInvoker(() => { }));
        }

        static List<Dictionary<string, string>> Queued(string process)
        {
            // Keeps rows whose process matches, then splits each params string on & and =, turning
            // + into a space before unescaping: "JobNo=10457&Bar=TAG-B" gives JobNo 10457 and Bar
            // TAG-B.
            return tQueue.RequestQTable.Select().Where(r => (string)r["process"] == process)
                .Select(r => ((string)r["params"]).Split('&').Select(p => p.Split('='))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')))).ToList();
        }

        static readonly int s_readerPort = FreePort();

        static int FreePort()
        {
            // Port 0 lets the operating system choose a free loopback port, which is read back
            // before the listener stops.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The peripherals of examples/RmsTerminal/config.V2.json, with the scale on a serial port.
        /// </summary>
        static void Settings(string scalePort, string gpsPort, bool streams)
        {
            var v = Config.Vars;
            v.MTDataShellEnabled = false;
            // streams turns on the RFID reader, the arm-lift switch and one waste stream. Without
            // it, only the scale and GPS are set up.
            v.RfidEnabled = streams;
            v.RfidReaderModel = RfidReaderModels.Alien9900;
            v.RfidReaderConnection = RfidReaderConnectionType.Network;
            v.RfidReaderAddress = "127.0.0.1";
            v.RfidReaderAddressPort = s_readerPort;
            // Tags read at -40 in the tests lie above this -50 threshold.
            v.RfidRssiThreshold = -50;
            v.RfidTagListPersistTimeInSec = 6;
            v.ArmLiftSensorEnabled = streams;
            v.ArmLiftSensors = new List<ArmLiftSensorSetting> {
                new ArmLiftSensorSetting { WasteType = "Recycling", DataProvider = DataProviderType.Keyboard, ComPort = "COM3", SensorType = ArmLiftSensorType.Switch, Enabled = true } };
            v.LoadCellDataProvider = DataProviderType.SerialPort;
            v.LoadCellDevice = "Elphinestone";
            v.LoadCellCom = scalePort;
            v.LoadCellBaud = "9600";
            // Tests without a receiver pass "NONE" here.
            v.GPSCom = gpsPort;
            v.GPSBaud = "4800";
            v.WasteTypeDetector = WasteTypeDetector.ArmLift;
            v.WasteStreams = streams
                ? new List<WasteStream> { new WasteStream { Index = 0, WasteType = "GEN", HasArmLiftSensor = true, HasRfidReader = true, HasScale = true } }
                : new List<WasteStream>();
            // Long enough that no bin is reported for want of a signal.
            v.MultiSignalMaxIntervalSec = 600;
            v.CompleteJobOnFirstLift = true;
        }

        static void PressF3()
        {
            // 0x0100 is the Win32 WM_KEYDOWN message, and 112 + 2 is the F3 key code.
            var m = Message.Create(IntPtr.Zero, 0x0100, (IntPtr)(112 + 2), IntPtr.Zero);
            // A true result means the provider consumed the key rather than passing it on.
            Assert.True(((KeyboardDataProvider)Device.Peripheries.ArmLiftSensors[0].DataProvider).PreFilterMessage(ref m));
        }

        [Fact]
        public void TagsAndArmLiftsSelectTheJobAndRecordItsBins()
        {
            // Remembers the log's length so that only text written during this test is searched
            // below.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "log.txt");
            long logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            using (var reader = new nsAlienRFID2.SimulatedAlienReader(s_readerPort, 1.5))
            using (var scale = new Pty())
            {
                try
                {
                    OnTerminal(() =>
                    {
                        RunTests.LoadRun(AppConfig.AppTypeEnum.Regular);
                        RunTests.ShowList(AppVars.RStopsList, 2, 2);
                        RunTests.ShowList(AppVars.RStopsDoneList, 2, 2);
                        // Job 10458 is selected first, so the later switch to 10457 shows that the
                        // tag chose the job.
                        AppVars.SelectJob("10458");
                        uiMain.RefreshAllData();
                        aSession.HasActiveSession = true;
                        // Settings comes last in setup, after the run is loaded and the session is
                        // active, just before the peripherals restart.
                        Settings(scale.Port, "NONE", true);
                    });
                    // Tags can be read only once the terminal's reader client has connected to the
                    // simulated reader.
                    WaitFor(() => Device.Peripheries.RfidReader.Status == ConnectionStatus.Connected);
                    Func<dStopsRow> job = () => AppVars.dataStops.FindStop("10457");
                    // The keyboard sensor on COM3 names the key it answers (PressF3: VK_F1 + 2).
                    using (var log = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        log.Seek(logStart, SeekOrigin.Begin);
                        Assert.Contains("Press key F3 to simulate an arm-lift signal on COM3", new StreamReader(log).ReadToEnd());
                    }

                    // The tag selects its job; the lift and the weight complete the bin.
                    reader.ReadTag("TAG-B", 0, -40);
                    WaitFor(() => AppVars.CurrentStop?.JobNumber == "10457");
                    Barrier();
                    // The Barrier above lets the list catch up, so its selected item reflects the
                    // current stop.
                    Assert.Equal("10457", AppVars.RStopsList._TBList.OfType<JobListItem>().Single(t => t.IsSelected).Job.JobNumber);
                    PressF3();
                    WaitFor(() => AppVars.BinCollector.GetBins().Any(b => b.ArmLifted));
                    scale.Write("ST,GS,+     20kg\r\n");
                    // With CompleteJobOnFirstLift, the first bin that is lifted and weighed
                    // completes the job: one "job" request with the tag as Bar and 20 as Wt, and
                    // no binLifted request.
                    WaitFor(() => Queued("job").Count == 1);
                    Barrier();
                    Assert.Equal("C", job().JobStatus);
                    Assert.Equal(20f, job().Bins.Single(b => b.BinID == "TAG-B" && b.Lifted && b.RfidTagDetected).WeightInKg);
                    Assert.Equal(new[] { "10457", "TAG-B", "20" }, Queued("job").Select(r => new[] { r["JobNo"], r["Bar"], r["Wt"] }).Single());
                    Assert.Empty(Queued("binLifted"));

                    // The job, completed at its first lift, takes its other bin and reports it.
                    reader.ReadTag("TAG-A", 0, -40);
                    WaitFor(() => AppVars.BinCollector.GetBins().Any(b => b.HasRfidTag));
                    // The switch takes a lift within a second of the last one for a faulty signal.
                    var since = Stopwatch.StartNew();
                    // Waits until more than a second has passed since the first lift, so the
                    // switch does not reject the second press.
                    WaitFor(() => since.ElapsedMilliseconds > 1000);
                    PressF3();
                    WaitFor(() => AppVars.BinCollector.GetBins().Any(b => b.ArmLifted));
                    scale.Write("ST,GS,+     25kg\r\n");
                    // Once the job is complete, further bins go out as binLifted requests instead.
                    WaitFor(() => Queued("binLifted").Count == 1);
                    Barrier();
                    var lifted = Queued("binLifted").Single();
                    Assert.Equal(new[] { "10457", "TAG-A", "25" }, new[] { lifted["JobNum"], lifted["RFID"], lifted["WeightKg"] });
                    Assert.True(job().AllBinsAreLifted);
                    // Both bins, TAG-B and TAG-A, count as serviced.
                    Assert.Equal(2, job().ContainersServiced);
                }
                finally
                {
                    // Runs even on failure, so later tests find the bulk terminal.
                    LeaveRegularRun();
                }
            }
        }

        [Fact]
        public void LiftedBinWeightIsSentWithADotUnderACommaCulture()
        {
            // Empties the queue so that the single binLifted row below is this one.
            tQueue.ClearQueue(true);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so 12.5 would read "12,5" if formatted with the
            // thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                AppRequests.rqBinLifted.Add(new AppData.BinCollecting.BinItem { JobNumber = "10457", BinID = "TAG-A", WeightInKg = 12.5f });
            }
            finally
            {
                // Restores the culture so later tests on this thread are unaffected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("12.5", Queued("binLifted").Single()["WeightKg"]);
        }

        [Fact]
        public void TimedOutBinsWithoutAnArmLiftAreNotRecorded()
        {
            using (var reader = new nsAlienRFID2.SimulatedAlienReader(s_readerPort, 1.5))
            using (var scale = new Pty())
            {
                try
                {
                    OnTerminal(() =>
                    {
                        RunTests.LoadRun(AppConfig.AppTypeEnum.Regular);
                        RunTests.ShowList(AppVars.RStopsList, 2, 2);
                        aSession.HasActiveSession = true;
                        Settings(scale.Port, "NONE", true);
                        // Overrides the 600 s from Settings while still inside setup, so before
                        // the peripherals restart, and bins without a lift time out quickly.
                        Config.Vars.MultiSignalMaxIntervalSec = 1;
                    });
                    WaitFor(() => Device.Peripheries.RfidReader.Status == ConnectionStatus.Connected);
                    // A tag of no job read with it leaves the match selected.
                    reader.ReadTag("TAG-C", 0, -40);
                    reader.ReadTag("TAG-NONE", 0, -40);
                    WaitFor(() => AppVars.CurrentStop?.JobNumber == "10459");
                    // Weights, but no arm lift: the bins time out.
                    scale.Write("ST,GS,+   5420kg\r\n");
                    WaitFor(() => AppVars.BinCollector.GetBins().Any(b => b.HasWeight));
                    // First a bin takes the weight, then every bin is dropped once the interval
                    // passes.
                    WaitFor(() => !AppVars.BinCollector.GetBins().Any());
                    Barrier();
                    Assert.Empty(Queued("binLifted"));
                    Assert.Empty(Queued("job"));
                    // No bin was counted against the job.
                    Assert.Equal(0, AppVars.dataStops.FindStop("10459").LiftedBinCount);
                }
                finally
                {
                    LeaveRegularRun();
                }
            }
        }

        /// <summary>
        /// Back to the logged-off bulk terminal the other tests expect.
        /// </summary>
        static void LeaveRegularRun()
        {
            // Runs on the UI thread, where the terminal's state is changed.
            uiMain.fMain.Invoke(new MethodInvoker(() =>
            {
                aSession.HasActiveSession = false;
                AppConfig.AppType = AppConfig.AppTypeEnum.Bulk;
                uiMain.RefreshAllData();
            }));
        }

        static string Nmea(string body)
        {
            int sum = 0;
            // The NMEA checksum is the XOR of every character between $ and *, written as two
            // uppercase hex digits.
            foreach (char c in body) sum ^= c;
            return string.Format("${0}*{1:X2}\r\n", body, sum);
        }

        static string Rmc(DateTime t, double lat)
        {
            // Turns decimal degrees into the NMEA ddmm.mmmm form: 37.8136 gives 37 × 100 + 0.8136
            // × 60 = 3748.816. Time and date both come from t.
            return Nmea(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "GPRMC,{0:HHmmss},A,{1:0000.0000},S,14457.7860,E,0.0,0.0,{0:ddMMyy},,", t, Math.Floor(lat) * 100 + (lat - Math.Floor(lat)) * 60));
        }

        [Fact]
        public void UnderbodyWeightsAreReportedWhenTheTruckStops()
        {
            using (var scale = new Pty())
            using (var gps = new Pty())
            {
                OnTerminal(() =>
                {
                    tQueue.ClearQueue(true);
                    Settings(scale.Port, gps.Port, false);
                });
                scale.Write("ST,GS,+   5230kg\r\nST,NT,+   1830kg\r\n");
                WaitFor(() => Device.Peripheries.Scale.LatestNetWeight.Weight.AmountInKg == 1830f);
                // No weight is queued before a GPS reading shows the truck stopped.
                Assert.Empty(Queued("weight"));

                // North at about 80 km/h, then creeping at half a metre a second: stopped.
                DateTime t = DateTime.UtcNow;
                double lat = 37.8136;
                gps.Write(Nmea("GPGGA,000000,3748.816,S,14457.786,E,1,07,1.0,35.0,M,,,,"));
                // Each step moves 0.0002° of latitude in one second, about 22 m/s or 80 km/h.
                for (int i = 0; i < 4; i++, t = t.AddSeconds(1), lat -= 0.0002) gps.Write(Rmc(t, lat));
                // Then 0.000005° per second, about 0.56 m/s.
                for (int i = 0; i < 4; i++, t = t.AddSeconds(1), lat -= 0.000005) gps.Write(Rmc(t, lat));
                // Once the truck has stopped, two weights are queued: net first, then gross, each
                // with three decimals and Kg.
                WaitFor(() => Queued("weight").Count == 2);
                Assert.Equal(new[] { "Net 1830.000 Kg", "Gross 5230.000 Kg" }, Queued("weight").Select(r => r["Type"] + " " + r["Weight"] + " " + r["WeightUom"]));
                // Closes the GPS port before the ptys are disposed.
                Device.Peripheries.GPS.Disconnect();
            }
        }

        [Fact]
        public void GpsIconIsPlainWithAFixAndCrossedOutOnceTheSignalIsLost()
        {
            using (var scale = new Pty())
            using (var gps = new Pty())
            {
                OnTerminal(() => Settings(scale.Port, gps.Port, false));
                var strip = uiMain.MessageBar.Controls.OfType<StatusStrip>().Single();
                // Takes the third StatusNotifyIcon on the message bar's strip as the GPS icon.
                StatusNotifyIcon icon = strip.Items.OfType<ToolStripButton>().Select(b => b.Tag).OfType<StatusNotifyIcon>().ElementAt(2);
                // A second without a fixed reading counts as a lost signal (30 s on the truck).
                FieldInfo signalMaxInterval = typeof(GenLib.Location.LocationProvider).GetField("m_gpsSignalMaxInterval", BindingFlags.NonPublic | BindingFlags.Instance);
                // Set through reflection on the shared GPS provider and restored in finally,
                // because other tests use the same provider.
                signalMaxInterval.SetValue(Device.Peripheries.GPS, 1000);
                try
                {
                    gps.Write(Nmea("GPGGA,000000,3748.816,S,14457.786,E,1,07,1.0,35.0,M,,,,"));
                    gps.Write(Rmc(DateTime.UtcNow, 37.8136));
                    WaitFor(() => Device.Peripheries.GPS.Location.IsFixed);
                    // The GPS thread's capture posts the position the icon reads.
                    AppRequests.rqGPS.Capture();
                    // No overlay means the plain icon.
                    WaitFor(() => icon.OverlayIcon == null);

                    // Nothing more is written, so after a second without a fixed reading the
                    // location becomes unfixed.
                    WaitFor(() => !Device.Peripheries.GPS.Location.IsFixed);
                    AppRequests.rqGPS.Capture();
                    // A fresh capture lets the icon pick up the lost signal, which it shows as an
                    // overlay.
                    WaitFor(() => icon.OverlayIcon != null);
                }
                finally
                {
                    Device.Peripheries.GPS.Disconnect();
                    signalMaxInterval.SetValue(Device.Peripheries.GPS, 30000);
                }
            }
        }
    }
}
