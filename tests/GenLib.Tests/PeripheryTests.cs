/*
 * Exercises the periphery layer end to end against simulated devices: serial devices through a pty
 * pair, network RFID readers and a telematics box on loopback addresses, and a built example
 * program run under mono. Every test starts from default settings with the settings files deleted
 * and the GPS and load cell ports off. It then edits Config.Vars in place and drives either the
 * shared Device.Peripheries manager or a PeripheryManager of its own through InitAll and
 * ConnectAll. It feeds input through the simulator and waits, through the polling WaitFor, for the
 * resulting events. Dispose disconnects everything and deletes the settings files again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GenLib.Configuration;
using GenLib.Location;
using GenLib.Periphery;
using GenLib.Periphery.Rfid;
using GenLib.Utils;
using ScaleIndicator;
using Xunit;

namespace GenLib.Tests
{
    /// <summary>
    /// A socat pty pair: the program opens Port, the test's device writes to Device.
    /// </summary>
    sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// A folder per pair holds the two link names that socat creates.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
        readonly Process m_socat;

        public PtyPair()
        {
            Directory.CreateDirectory(m_dir);
            // socat joins two raw ptys with echo off, so bytes written at Device come out at Port
            // and the other way round; the constructor blocks, asserting, until both links exist.
            m_socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Device}") { UseShellExecute = false });
            PeripheryTests.WaitFor(() => File.Exists(Port) && File.Exists(Device));
        }

        public string Port => Path.Combine(m_dir, "port");
        public string Device => Path.Combine(m_dir, "device");

        public void Dispose()
        {
            // socat is killed only if it is still running, and then the folder holding the links
            // is removed.
            if (!m_socat.HasExited) m_socat.Kill();
            Directory.Delete(m_dir, true);
        }
    }

    public class PeripheryTests : IDisposable
    {
        static readonly string[] ConfigFiles = { "config.V2.json", "config_Last_Working.v2.json", "config.xml.txt", "config_Last_Working.xml.txt" };

        /// <summary>
        /// The condition is polled every 20 ms for up to ms milliseconds, 10 s by default, and the
        /// test fails with "timed out" if it is still false; no messages are pumped while waiting.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms) Thread.Sleep(20);
            Assert.True(condition(), "timed out");
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped before
            // returning so the caller's simulator can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Default settings with every device off; the GPS port NONE.
        /// </summary>
        public PeripheryTests()
        {
            foreach (var f in ConfigFiles) File.Delete(General.CodePath + f);
            Config.LoadConfig();
            Config.Vars.GPSCom = "NONE";
            Config.Vars.LoadCellCom = "NONE";
            Config.Vars.RfidVtcGpioEnabled = true;
        }

        public void Dispose()
        {
            // The shared manager is disconnected so the next test can open the same ports and
            // files.
            Device.Peripheries.DisconnectAll();
            foreach (var f in ConfigFiles) File.Delete(General.CodePath + f);
        }

        [Fact]
        public void Device_identity_is_read_and_written_and_idle_and_power_state_answer_on_Linux()
        {
            string file = General.CodePath + "device.txt";
            // device.txt holds one device per line, an id then a tenant name, split by ", " or by
            // a space; the first line's id, 12, becomes DeviceId.
            File.WriteAllText(file, "12, North Depot\n34 South\n");
            try
            {
                Assert.True(Device.LoadDeviceInfo());
                Assert.Equal("12", Device.DeviceId);
                Assert.Equal("North Depot", Device.FindDeviceById("12").TenantName);
                Assert.Equal("South", Device.FindDeviceById("34").TenantName);
                int changed = 0;
                Device.DeviceIdChanged += (s, e) => changed++;
                // Setting DeviceId raises DeviceIdChanged once, and after saving and reloading
                // only one device item remains.
                Device.DeviceId = "77";
                Assert.Equal(1, changed);
                Assert.True(Device.SaveDeviceInfo());
                Assert.True(Device.LoadDeviceInfo());
                Assert.Equal("77", Device.DeviceId);
                Assert.Single(Device.DeviceItems);
                // A file holding only a blank line fails to load, and an empty id throws
                // ArgumentNullException.
                File.WriteAllText(file, "\n");
                Assert.False(Device.LoadDeviceInfo());
                Assert.Throws<ArgumentNullException>(() => Device.DeviceId = "");
            }
            finally
            {
                File.Delete(file);
            }

            // Just after a movement, an idle limit of 3600 s is not yet reached, a limit of 0 is,
            // and a negative limit never counts as idle.
            Device.UpdateMovement(MovementTypes.ArmLiftSignal);
            Assert.False(Device.IsIdleForTooLong(3600));
            Assert.True(Device.IsIdleForTooLong(0));
            Assert.False(Device.IsIdleForTooLong(-1));
            // The time since the last power-online movement is at least the time since the last
            // movement of any kind.
            Assert.True(Device.ElapseSinceLastMovement(MovementTypes.PowerOnline) >= Device.ElapseSinceLastMovement());

            // No VTC1010 here: power comes from the system, GPIO calls do nothing.
            Assert.False(Device.IsVTC1010);
            Device.GetPowerLineStatus();
            Device.IsBatteryLifeTooLow();
            VTC.VTCDevice.SetGpioOutput(1, true);

            // Reboot and shutdown only log on Unix; a scheduled reboot can be cancelled.
            Device.Reboot();
            Device.Shutdown();
            // Reboot with a delay of 3600 only schedules the reboot, and CancelReboot clears it.
            Device.Reboot(3600);
            Assert.True(Device.RebootIsScheduled);
            Device.CancelReboot();
            Assert.False(Device.RebootIsScheduled);
        }

        /// <summary>
        /// This interface lets the theory drive either simulated reader the same way; both are
        /// built on the chosen port with 1.5 as their second argument.
        /// </summary>
        interface ISimReader : IDisposable { int Port { get; } void ReadTag(string id, int antenna, double rssi); }
        class Alien : nsAlienRFID2.SimulatedAlienReader, ISimReader { public Alien(int port) : base(port, 1.5) { } }
        class Impinj : global::Impinj.OctaneSdk.SimulatedSpeedway, ISimReader { public Impinj(int port) : base(port, 1.5) { } }

        [Theory]
        [InlineData(RfidReaderModels.Alien9900)]
        [InlineData(RfidReaderModels.ImpinjSpeedway)]
        public void Rfid_tags_arrive_expire_and_a_lost_reader_reconnects(RfidReaderModels model)
        {
            int port = FreePort();
            // start builds a new simulator on the same port; it is called again after the first
            // one is disposed, to test reconnection.
            Func<ISimReader> start = () => model == RfidReaderModels.Alien9900 ? (ISimReader)new Alien(port) : new Impinj(port);
            Config.Vars.RfidEnabled = true;
            Config.Vars.RfidReaderModel = model;
            Config.Vars.RfidReaderConnection = RfidReaderConnectionType.Network;
            Config.Vars.RfidReaderAddress = "127.0.0.1";
            Config.Vars.RfidReaderAddressPort = port;
            Config.Vars.RfidReaderMacAddress = "00:16:25:12:34:56";
            // Tags stay in the list for 1 s after their last read.
            Config.Vars.RfidTagListPersistTimeInSec = 1;
            // The host name here ends in 12-34-56, the last three bytes of the MAC set above, and
            // is mapped to the loopback port.
            System.Environment.SetEnvironmentVariable("OCTANE_READER_HOSTS", $"speedwayr-12-34-56.local=127.0.0.1:{port}");

            var sim = start();
            var manager = new PeripheryManager();
            var updates = new List<TagListUpdatedEventArgs>();
            try
            {
                manager.InitAll();
                RfidReader reader = manager.RfidReader;
                // The reader retries every second, so it notices the loss and return of the
                // simulator within the 20 s waits.
                reader.ReconnectIntervalInSec = 1;
                reader.TagListUpdated += (s, e) => { lock (updates) updates.Add(e); };
                manager.ConnectAll();
                WaitFor(() => reader.Status == ConnectionStatus.Connected);

                sim.ReadTag("E200341100000001", 1, -70); // weaker than the -50 dBm threshold
                sim.ReadTag("E200341100000002", 1, -42);
                WaitFor(() => updates.Any(u => u.TagsAdded.Count > 0));
                // Only the stronger tag is added.
                Assert.Equal(new[] { "E200341100000002" }, updates.SelectMany(u => u.TagsAdded).Select(t => t.TagID));
                // Impinj's reader takes the default persist time (its FromConfig applies beep and RSSI only).
                WaitFor(() => reader.TagList.Count == 0, 15000);
                // Once the tag has aged out, the last update is marked Updated and adds nothing.
                Assert.True(updates.Last().Updated);
                Assert.Empty(updates.Last().TagsAdded);
                // For this reader model, the reader's external output must go back to 0 once the
                // list is empty.
                if (sim is Alien alien) WaitFor(() => alien.ExternalOutput == 0);

                // Disposing the simulator drops the connection; a new one on the same port must be
                // picked up again without another ConnectAll.
                sim.Dispose();
                WaitFor(() => reader.Status != ConnectionStatus.Connected, 20000);
                sim = start();
                WaitFor(() => reader.Status == ConnectionStatus.Connected, 20000);
                lock (updates) updates.Clear();
                sim.ReadTag("E200341100000003", 2, -40);
                // The read on antenna 2 checks that the antenna number reaches the tag event.
                WaitFor(() => updates.Any(u => u.TagsAdded.Any(t => t.TagID == "E200341100000003" && t.AntennaPortNumber == 2)));
            }
            finally
            {
                // Both the manager and the simulator are disposed even when an assertion fails,
                // which frees the port.
                manager.DisposeAll();
                sim.Dispose();
            }
        }

        /// <summary>
        /// The checksum is the XOR of every character between '$' and '*', written as two hex
        /// digits, and the sentence ends in CRLF.
        /// </summary>
        static string Nmea(string body)
        {
            int sum = 0;
            foreach (char c in body) sum ^= c;
            return string.Format("${0}*{1:X2}\r\n", body, sum);
        }

        /// <summary>
        /// Latitude and longitude are turned into degrees and minutes: 37.8136 becomes 37 * 100 +
        /// 0.8136 * 60 = 3748.816, marked S; the time goes in as HHmmss and the date as ddMMyy,
        /// with speed and course given as 0.0.
        /// </summary>
        static string Rmc(DateTime t, double lat, double lng)
        {
            return Nmea(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "GPRMC,{0:HHmmss},A,{1:0000.0000},S,{2:00000.0000},E,0.0,0.0,{0:ddMMyy},,", t,
                Math.Floor(lat) * 100 + (lat - Math.Floor(lat)) * 60, Math.Floor(lng) * 100 + (lng - Math.Floor(lng)) * 60));
        }

        [Fact]
        public void Gps_fixes_from_nmea_give_position_speed_heading_moving_stopped_and_signal_lost()
        {
            using (var pty = new PtyPair())
            {
                Config.Vars.GPSCom = pty.Port;
                Config.Vars.GPSBaud = "4800";
                var gps = Device.Peripheries.GPS;
                Assert.IsType<GpsSensor>(gps);
                // The private limit on the gap between GPS signals is cut to 3000 ms by
                // reflection, so SignalLost fires within the later 8 s wait.
                typeof(LocationProvider).GetField("m_gpsSignalMaxInterval", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(gps, 3000);
                var events = new List<string>();
                gps.StartMoving += (s, e) => { lock (events) events.Add("moving"); };
                gps.Stopped += (s, e) => { lock (events) events.Add("stopped"); };
                gps.SignalLost += (s, e) => { lock (events) events.Add("lost"); };
                gps.Connect();
                // A 1-byte buffer and a Flush after each write send every sentence through at
                // once.
                using (var device = new FileStream(pty.Device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                {
                    Action<string> send = text => { var b = Encoding.ASCII.GetBytes(text); device.Write(b, 0, b.Length); device.Flush(); };
                    // Times start 60 s in the past and step one second per sentence.
                    var t = DateTime.UtcNow.AddSeconds(-60);
                    double lat = 37.8136, lng = 144.9631;
                    // This GGA sentence gives the satellite count of 7 that is checked below.
                    send(Nmea("GPGGA,000000,3748.816,S,14457.786,E,1,07,1.0,35.0,M,,,,"));
                    // South-west... north at about 80 km/h: 0.0002 degrees (22 m) a second.
                    for (int i = 0; i < 4; i++, t = t.AddSeconds(1), lat -= 0.0002) send(Rmc(t, lat, lng));
                    // The four sentences carry latitudes 37.8136, 37.8134, 37.8132 and 37.8130
                    // south; waiting for -37.8130 means all four were read, and with the
                    // latitude's size shrinking in the south, the track points north.
                    WaitFor(() => gps.Status == GpsSensorStatus.Fixed && Math.Abs((double)gps.Location.Latitude + 37.8130) < 0.0001);
                    Assert.Equal(144.9631, (double)gps.Location.Longitude, 4);
                    // The sentences' own speed field is 0.0, so the 70 to 90 km/h range must come
                    // from how far the position moved between sentences.
                    Assert.InRange((double)gps.Location.Speed, 70, 90);
                    Assert.True((double)gps.Location.Track < 1 || (double)gps.Location.Track > 359);
                    Assert.Equal(7m, gps.Location.Satelites);

                    // A bad checksum is ignored.
                    string good = Rmc(t, 10, 10);
                    int sum = Convert.ToInt32(good.Substring(good.Length - 4, 2), 16);
                    // Only the lowest bit of the checksum is flipped; the latitude check below
                    // shows that the 10, 10 position never got in.
                    send(good.Substring(0, good.Length - 4) + (sum ^ 1).ToString("X2") + "\r\n");
                    // Then creeping at 0.55 m a second: stopped.
                    for (int i = 0; i < 4; i++, t = t.AddSeconds(1), lat -= 0.000005) send(Rmc(t, lat, lng));
                    WaitFor(() => events.Contains("stopped"));
                    Assert.InRange((double)gps.Location.Latitude, -37.82, -37.80);
                    Assert.Equal("moving", events.First());

                    // No sentence arrives after the last one, so with the 3000 ms limit the signal
                    // must be reported lost within 8 s.
                    WaitFor(() => events.Contains("lost"), 8000);
                }
                Device.Peripheries.DisconnectAll();

                // With no port set there is no GPS to start: connecting it reports that instead of throwing.
                Config.Vars.GPSCom = null;
                gps.Connect();
                WaitFor(() => gps.Status == GpsSensorStatus.ErrorOccured);
            }
        }

        static IPAddress UniqueLoopback()
        {
            var r = new Random();
            // Any address in the 127 block reaches loopback, so each test gets an address of its
            // own and the fixed serial port never clashes between tests.
            return IPAddress.Parse($"127.{r.Next(20, 250)}.{r.Next(1, 250)}.{r.Next(1, 250)}");
        }

        [Fact]
        public void Mtdata_box_gives_positions_inputs_and_feeds_a_scale_through_its_serial_pass_through()
        {
            // The box's serial-mode port is the code's fixed 5505: the box gets an address of its own.
            IPAddress address = UniqueLoopback();
            using (var box = new global::MTData.SimulatedBox(address, 0, 5505))
            {
                // The shell port the box ended up on is read back and handed to the program
                // through MTDATA_SHELL_PORT.
                System.Environment.SetEnvironmentVariable("MTDATA_SHELL_PORT", box.ShellPort.ToString());
                Config.Vars.MTDataShellEnabled = true;
                Config.Vars.MTDataShellAddress = address.ToString();
                Config.Vars.MTDataShellSerialPortBaudRate = 19200;
                Config.Vars.LoadCellDataProvider = DataProviderType.MTDataShell;
                Config.Vars.LoadCellDevice = "Elphinestone";
                Config.Vars.ArmLiftSensorEnabled = true;
                Config.Vars.ArmLiftSensors = new List<ArmLiftSensorSetting> {
                    new ArmLiftSensorSetting { WasteType = "General", DataProvider = DataProviderType.MTDataShell, SensorType = ArmLiftSensorType.Switch, Enabled = true } };
                var p = Device.Peripheries;
                var lifts = new List<PeripheryManager.ArmLiftedEventArgs>();
                p.ArmLifted += (s, e) => { lock (lifts) lifts.Add(e); };
                p.InitAll();
                p.ConnectAll();
                Assert.IsType<GenLib.MTData.MTDataLocationProvider>(p.GPS);
                // The box's pass-through baud reaching 19200 shows the serial settings were sent
                // to it.
                WaitFor(() => box.PassThroughBaud == 19200);

                box.SetPosition(-37.8136, 144.9631, 0, 0);
                // The wait also needs a non-zero latitude, since Fixed alone does not prove the
                // position arrived.
                WaitFor(() => p.GPS.Status == GpsSensorStatus.Fixed && p.GPS.Location.Latitude != 0);
                Assert.Equal(-37.8136, (double)p.GPS.Location.Latitude, 4);
                Assert.Equal(144.9631, (double)p.GPS.Location.Longitude, 4);

                // Turning the first input on raises one lift carrying the configured waste type
                // and the box's position.
                box.SetInputs(true, false, false, false);
                WaitFor(() => lifts.Count == 1);
                Assert.Equal("General", lifts[0].WasteType);
                Assert.Equal(-37.8136, lifts[0].Location.Lat, 4);

                // The box's serial line passes this text to the scale parser chosen by
                // LoadCellDevice, which reads it as 4321.
                box.SerialIn(Encoding.ASCII.GetBytes("ST,GS,+   4321kg\r\n"));
                WaitFor(() => p.Scale.LatestWeight.Weight.Amount == 4321f);
                p.DisconnectAll();
            }
            Config.Vars.MTDataShellEnabled = false;
        }

        [Fact]
        public void Mtdata_input_lifts_only_the_sensor_set_to_that_input()
        {
            IPAddress address = UniqueLoopback();
            using (var box = new global::MTData.SimulatedBox(address, 0, 5505))
            {
                System.Environment.SetEnvironmentVariable("MTDATA_SHELL_PORT", box.ShellPort.ToString());
                Config.Vars.MTDataShellEnabled = true;
                Config.Vars.MTDataShellAddress = address.ToString();
                Config.Vars.ArmLiftSensorEnabled = true;
                // The legacy text gives waste type, provider, sensor type, input number and
                // enabled flag; General listens on input 1 and Organics on input 2.
                Config.Vars.ArmLiftSensors = new[] { "General;MTDataShell;Switch;1;True", "Organics;MTDataShell;Switch;2;True" }.Select(ArmLiftSensorSetting.Parse).ToList();
                var p = Device.Peripheries;
                var lifts = new List<string>();
                p.ArmLifted += (s, e) => { lock (lifts) lifts.Add(e.WasteType); };
                p.InitAll();
                p.ConnectAll();
                WaitFor(() => p.ArmLiftSensors.All(x => x.Status == PeripheryDeviceStatus.Connected));
                box.SetInputs(false, true, false, false);
                WaitFor(() => lifts.Count == 1);
                // Input 2 is already on, so only input 1 turning on adds a lift, and the sleep
                // checks that no extra lift follows.
                box.SetInputs(true, true, false, false);
                WaitFor(() => lifts.Count == 2);
                Thread.Sleep(300);
                Assert.Equal(new[] { "Organics", "General" }, lifts);
                p.DisconnectAll();
                // The disposed sensors are let go, so a later ConnectAll does not reach them.
                Assert.Empty(p.ArmLiftSensors);
            }
            Config.Vars.MTDataShellEnabled = false;
        }

        static void PressKey(ArmLiftSensor sensor, int key)
        {
            // The key code goes in as the message's wParam, and the keyboard provider's filter
            // must claim the message by returning true.
            var m = Message.Create(IntPtr.Zero, 0x0100, (IntPtr)key, IntPtr.Zero);
            Assert.True(((KeyboardDataProvider)sensor.DataProvider).PreFilterMessage(ref m));
        }

        [Fact]
        public void Genv_counter_and_keyboard_hopper_switches_raise_lifts_with_counts_position_and_the_faulty_signal_guard()
        {
            using (var pty = new PtyPair())
            using (var counter = new Indicator("genv", 100))
            {
                // The counter indicator answers on the device end of the pty at 9600 baud.
                counter.OpenSerial(pty.Device, 9600);
                Config.Vars.ArmLiftSensorEnabled = true;
                Config.Vars.ArmLiftSensors = new List<ArmLiftSensorSetting> {
                    new ArmLiftSensorSetting { WasteType = "Glass", DataProvider = DataProviderType.SerialPort, ComPort = pty.Port, SensorType = ArmLiftSensorType.GenV, Enabled = true } };
                // Hopper switches exist in hopper-switch mode; their settings survive the legacy text form.
                Config.Vars.WasteTypeDetector = WasteTypeDetector.HopperSwith;
                Config.Vars.HopperSwitchSensors = new[] { "General;Keyboard;COM3;9600;Switch;0;True", "Paper;Keyboard;COM4;9600;Switch;0;True" }
                    .Select(s => ArmLiftSensorSetting.Parse(ArmLiftSensorSetting.Parse(s).ToString())).ToList();

                var p = Device.Peripheries;
                var lifts = new List<PeripheryManager.ArmLiftedEventArgs>();
                var hoppers = new List<PeripheryManager.ArmLiftedEventArgs>();
                var errors = new List<string>();
                p.ArmLifted += (s, e) => { lock (lifts) lifts.Add(e); };
                p.HopperSwitched += (s, e) => { lock (hoppers) hoppers.Add(e); };
                p.HopperSwitchSensorError += (s, e) => { lock (errors) errors.Add(e.ErrorMessage); };
                // The debug GPS position set here is the position that lifts and hopper switches
                // report.
                p.GPS.SetDebugGpsData(-37.5, 145.25, 0);
                p.InitAll();
                p.ConnectAll();

                // Each new count from the counter raises one lift; the sleep after the second
                // count confirms no extra lift comes, and LiftCount reads 2.
                counter.Current = Reading.Parse("1");
                WaitFor(() => lifts.Count == 1);
                counter.Current = Reading.Parse("2");
                WaitFor(() => lifts.Count == 2);
                Thread.Sleep(300);
                Assert.Equal(2, lifts.Count);
                Assert.Equal(2, lifts[1].Sensor.LiftCount);
                Assert.Equal("Glass", lifts[1].WasteType);
                Assert.Equal(-37.5, lifts[1].Location.Lat, 6);
                Assert.Equal(145.25, lifts[1].Location.Long, 6);

                Assert.Equal(2, p.HopperSwitchSensors.Count);
                ArmLiftSensor paper = p.HopperSwitchSensors[1];
                // The first hopper switch is current until another one is pressed.
                Assert.Same(p.HopperSwitchSensors[0], p.CurrentHopper);
                PressKey(paper, 112 + 3); // F4 for COM4
                WaitFor(() => hoppers.Count == 1);
                Assert.Same(paper, p.CurrentHopper);
                Assert.Equal(1, hoppers[0].Sensor.LiftCount);
                Assert.Equal(-37.5, hoppers[0].Location.Lat, 6);

                // A keyboard switch that is disconnected can be connected again.
                paper.DataProvider.Disconnect();
                Assert.Equal(PeripheryDeviceStatus.Disconnected, paper.DataProvider.Status);
                paper.DataProvider.Connect();

                // Rapid repeats are not lifts; past the limit the sensor reports bad wiring.
                var sw = (ArmLiftSensorSwitch)paper;
                // With a limit of 10, each of these 11 quick presses counts as faulty rather than
                // as a hopper switch, and going past the limit raises a single error. Each wait
                // needs the count to step by one, so no two presses merge.
                sw.MaxFaultySignalCount = 10;
                for (int i = 0; i < 11; i++)
                {
                    PressKey(paper, 112 + 3);
                    int n = i + 1;
                    WaitFor(() => sw.FaultySignalCount == n);
                }
                Assert.Single(hoppers);
                WaitFor(() => errors.Count == 1);
                Assert.Contains("bad wiring", errors[0]);
                p.DisconnectAll();
            }
        }

        [Fact]
        public void Readme_genv_entry_without_a_baud_rate_gets_9600()
        {
            // The default settings are saved first, so the regular expression finds an empty
            // ArmLiftSensors array to replace with one serial GenV entry that has no baud rate.
            Assert.True(Config.SaveConfig());
            string file = General.CodePath + "config.V2.json";
            File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "\"ArmLiftSensors\": \\[\\s*\\]",
                "\"ArmLiftSensors\": [{\"WasteType\": \"Glass\", \"DataProvider\": \"SerialPort\", \"ComPort\": \"/tmp/ttyGenv\", \"SensorType\": \"GenV\", \"Enabled\": true}]"));
            Assert.True(Config.LoadConfig());
            using (var sensor = Device.Peripheries.CreateArmLiftSensor(Config.Vars.ArmLiftSensors[0]))
                Assert.Equal("/tmp/ttyGenv:9600", sensor.DataProvider.Name);
        }

        [Fact]
        public void Example_prints_the_events_from_the_stand_ins()
        {
            int rfidPort = FreePort();
            IPAddress address = UniqueLoopback();
            Config.Vars.RfidEnabled = true;
            Config.Vars.RfidReaderModel = RfidReaderModels.Alien9900;
            Config.Vars.RfidReaderAddress = "127.0.0.1";
            Config.Vars.RfidReaderAddressPort = rfidPort;
            Config.Vars.MTDataShellEnabled = true;
            Config.Vars.MTDataShellAddress = address.ToString();
            Config.Vars.LoadCellDataProvider = DataProviderType.MTDataShell;
            Config.Vars.LoadCellDevice = "Elphinestone";
            Config.Vars.ArmLiftSensorEnabled = true;
            Config.Vars.ArmLiftSensors = new List<ArmLiftSensorSetting> {
                new ArmLiftSensorSetting { WasteType = "General", DataProvider = DataProviderType.MTDataShell, SensorType = ArmLiftSensorType.Switch, Enabled = true } };
            // The settings are saved and copied for the example program, which reads the copy
            // named on its command line; afterwards both devices are switched off again in this
            // process's settings.
            Assert.True(Config.SaveConfig());
            string config = Path.Combine(Path.GetTempPath(), "periphery-example-" + Guid.NewGuid().ToString("N") + ".json");
            File.Copy(General.CodePath + "config.V2.json", config);
            Config.Vars.MTDataShellEnabled = false;
            Config.Vars.RfidEnabled = false;

            // The path climbs five levels from the code path to the example's Release build, which
            // has to be present for this test.
            string exe = Path.GetFullPath(Path.Combine(General.CodePath, "../../../../../examples/PeripheryExample/bin/Release/net48/PeripheryExample.exe"));
            using (var reader = new nsAlienRFID2.SimulatedAlienReader(rfidPort, 2))
            using (var box = new global::MTData.SimulatedBox(address, 0, 5505))
            {
                // The example runs under mono with the config copy as its argument, and the box's
                // shell port goes into its environment.
                var start = new ProcessStartInfo("mono", $"\"{exe}\" \"{config}\"") { UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["MTDATA_SHELL_PORT"] = box.ShellPort.ToString();
                var output = new StringBuilder();
                using (var example = Process.Start(start))
                {
                    // Output lines arrive on another thread and are appended under a lock; printed
                    // searches all the text gathered so far.
                    example.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    example.BeginOutputReadLine();
                    Func<string, bool> printed = text => { lock (output) return output.ToString().Contains(text); };
                    try
                    {
                        WaitFor(() => printed("Peripherals started"), 20000);
                        box.SetPosition(-37.8136, 144.9631, 30, 90);
                        WaitFor(() => printed("GPS fix: -37.813600, 144.963100"));
                        Assert.True(printed("Moving"));
                        reader.ReadTag("E2003411B8020115", 0, -45);
                        WaitFor(() => printed("RFID tags added: [E2003411B8020115"));
                        box.SetInputs(true, false, false, false);
                        // The expected line names the sensor as Any input, with count 1, waste
                        // type General and the box's position.
                        WaitFor(() => printed("Arm lifted: MTDataShell:Any,Switch (count 1, waste type \"General\") at -37.813600, 144.963100"));
                        box.SerialIn(Encoding.ASCII.GetBytes("ST,GS,+   1234kg\r\n"));
                        WaitFor(() => printed("Weight: 1234 kg"));
                    }
                    finally
                    {
                        // The example is killed if it is still running, and the config copy is
                        // deleted whether or not the waits passed.
                        if (!example.HasExited) example.Kill();
                        File.Delete(config);
                    }
                }
            }
        }
    }
}
