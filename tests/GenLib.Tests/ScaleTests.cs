/*
 * Checks that GenLib scale drivers turn indicator output into weight events. Most cases push bytes
 * by hand through FeedProvider; others reach an Indicator object that serves a set Current reading
 * over TCP or over a serial pty pair. Each driver is built around its provider, and Record
 * subscribes to WeightUpdated before any data arrives. Assertions then check the collected events,
 * LatestWeight, Status changes and the bytes the driver sent back. Cases that run on background
 * threads poll with WaitFor, and WeightData arithmetic and the weight alert are checked directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GenLib.Periphery;
using GenLib.Periphery.DataSource;
using GenLib.Periphery.Scale;
using ScaleIndicator;
using Xunit;

namespace GenLib.Tests
{
    /// <summary>
    /// A channel the test feeds by hand; it keeps what the driver sends.
    /// </summary>
    class FeedProvider : DataProvider
    {
        /// <summary>
        /// Collects every byte passed to Send, in call order, so a driver's replies can be compared
        /// byte for byte; only the test clears it.
        /// </summary>
        public readonly List<byte> Sent = new List<byte>();
        /// <summary>
        /// Assertions follow Feed directly, so they depend on the driver having handled the bytes
        /// before this call returns.
        /// </summary>
        public void Feed(byte[] data) => AppendData(data, data.Length);
        /// <summary>
        /// Each char is cast to a byte, so escapes such as \x02 become single control bytes; a char
        /// above 0xFF would lose its high bits.
        /// </summary>
        public void Feed(string text) => Feed(text.Select(c => (byte)c).ToArray());
        /// <summary>
        /// Connect and Disconnect only change Status; no I/O takes place.
        /// </summary>
        public override void Connect() => Status = PeripheryDeviceStatus.Connected;
        public override void Disconnect() => Status = PeripheryDeviceStatus.Disconnected;
        /// <summary>
        /// Always true, whatever Status holds.
        /// </summary>
        public override bool IsStillConnected() => true;
        public override string Send(byte[] data) { Sent.AddRange(data); return null; }
    }

    public class ScaleTests
    {
        /// <summary>
        /// The handler locks the list because the TCP, serial and demo cases raise events on other
        /// threads.
        /// </summary>
        static List<WeightUpdatedEventArgs> Record(ScaleDevice scale)
        {
            var list = new List<WeightUpdatedEventArgs>();
            scale.WeightUpdated += (s, e) => { lock (list) list.Add(e); };
            return list;
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or ms elapses, then checks once more. A
        /// condition that turns true right at the deadline still passes; the reconnect case
        /// stretches the default 8000 ms to 15000.
        /// </summary>
        static void WaitFor(Func<bool> condition, int ms = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms) Thread.Sleep(20);
            Assert.True(condition(), "timed out");
        }

        /// <summary>
        /// Each row gives a driver, a model name for Frames.Build, a reading, and the expected
        /// amount, unit, motion flag and weight type. Similar readings map differently per driver:
        /// ScaleElphinstone reports Gross for "8200 kg", while ScaleCardinal225 reports Unknown for
        /// "17620 lb".
        /// </summary>
        [Theory]
        [InlineData(typeof(ScaleAvery), "general", "1234.5 kg N M", 1234.5f, UnitOfMessure.Kg, true, WeightType.Net)]
        [InlineData(typeof(ScaleElphinstone), "general", "8200 kg", 8200f, UnitOfMessure.Kg, false, WeightType.Gross)]
        [InlineData(typeof(ScaleLoadRiteLR920), "general", "-12.5 t", -12.5f, UnitOfMessure.Tonne, false, WeightType.Gross)]
        [InlineData(typeof(ScaleIconixLC44), "general", "3000 lb", 3000f, UnitOfMessure.Lb, false, WeightType.Gross)]
        [InlineData(typeof(ScaleDigiSensMetiron), "general", "40 kg M", 40f, UnitOfMessure.Kg, true, WeightType.Gross)]
        [InlineData(typeof(ScaleNuweighJAC320SB400), "general", "15.25 t N", 15.25f, UnitOfMessure.Tonne, false, WeightType.Net)]
        [InlineData(typeof(ScaleNuweighJAC350), "general", "999 kg", 999f, UnitOfMessure.Kg, false, WeightType.Gross)]
        [InlineData(typeof(ScaleCardinal225), "cardinal", "17620 lb", 17620f, UnitOfMessure.Lb, false, WeightType.Unknown)]
        [InlineData(typeof(ScaleAveryE1205), "e1205", "9.125 lb", 9.125f, UnitOfMessure.Lb, false, WeightType.Unknown)]
        [InlineData(typeof(ScaleGedgeGS600), "gedge", "12345 kg N", 12345f, UnitOfMessure.Kg, false, WeightType.Net)]
        [InlineData(typeof(ScaleVishayPM1800), "pm1800", "5433 kg M", 5433f, UnitOfMessure.Kg, true, WeightType.Unknown)]
        [InlineData(typeof(ScaleRinstrum), "rinstrum", "12.5 t N", 12.5f, UnitOfMessure.Tonne, false, WeightType.Net)]
        [InlineData(typeof(ScaleRinstrum), "rinstrum", "-250 kg M", -250f, UnitOfMessure.Kg, true, WeightType.Gross)]
        [InlineData(typeof(ScaleMettlerToledoIND570), "ind570", "1234.5 lb N M", 1234.5f, UnitOfMessure.Lb, true, WeightType.Net)]
        [InlineData(typeof(ScaleMettlerToledoIND570), "ind570", "-12.34 t", -12.34f, UnitOfMessure.Tonne, false, WeightType.Gross)]
        [InlineData(typeof(ScaleVishay1300), "vishay1300", "3764 kg N", 3764f, UnitOfMessure.Kg, false, WeightType.Net)]
        public void Driver_turns_indicator_frames_into_weights(Type driver, string model, string reading, float amount,
            UnitOfMessure unit, bool motion, WeightType type)
        {
            var provider = new FeedProvider();
            // CreateInstance passes only the provider, so each driver listed needs a constructor
            // with one parameter that accepts a FeedProvider.
            var scale = (ScaleDevice)Activator.CreateInstance(driver, provider);
            var weights = Record(scale);
            // The whole frame goes in with one Feed call, so Assert.Single fails if the driver
            // raises a duplicate event or none.
            provider.Feed(Frames.Build(model, Reading.Parse(reading), 7));
            var e = Assert.Single(weights);
            // Precision 3 rounds both sides to three decimals; -12.34f widened to double is
            // -12.3400001..., which rounds to -12.34.
            Assert.Equal(amount, e.Weight.Amount, 3);
            Assert.Equal(unit, e.Weight.Unit);
            Assert.Equal(motion, e.IsMotion);
            Assert.Equal(type, e.Weight.WeightType);
            // LatestWeight must already hold the amount from the same frame that raised the event.
            Assert.Equal(amount, scale.LatestWeight.Weight.Amount, 3);
        }

        /// <summary>
        /// Each row is one hand-written frame the driver must reject outright; Assert.Empty means
        /// no WeightUpdated at all, not a zero weight.
        /// </summary>
        [Theory]
        [InlineData(typeof(ScaleRinstrum), "\x02 12345.0O   - kg\x03")] // overload
        [InlineData(typeof(ScaleRinstrum), "\x02 123\x02")] // frame cut short by the next one
        [InlineData(typeof(ScaleMettlerToledoIND570), "\x02\x22\x30\x20001234\r")] // truncated
        [InlineData(typeof(ScaleMettlerToledoIND570), "\x02\x22\x34\x20001234000000\r")] // out of range
        [InlineData(typeof(ScaleVishayPM1800), "\x02G 5433kg\r\x03")] // wrong length
        [InlineData(typeof(ScaleAvery), "ST,GS,+ --.-kg\r\n")] // no number
        [InlineData(typeof(ScaleAvery), "ST,GS,+ 12#4kg\r\n")] // garbled digits
        [InlineData(typeof(ScaleCardinal225), "\x02U  17620 xx  \x03\r\n")] // unknown unit
        [InlineData(typeof(ScaleBilanciaiD400), "   NET    garbage kg20\r\n")] // MPP reply with no weight
        public void Garbled_or_partial_frames_give_no_weight(Type driver, string frame)
        {
            var provider = new FeedProvider();
            var weights = Record((ScaleDevice)Activator.CreateInstance(driver, provider));
            provider.Feed(frame);
            Assert.Empty(weights);
        }

        /// <summary>
        /// The AutoDetect row is fed an extended-string frame, and the RAW row a general frame.
        /// </summary>
        [Theory]
        [InlineData(ScaleBilanciaiD400.FormatOfString.CbString, "d400-cb", "1234 kg", 1234f, UnitOfMessure.Kg)]
        [InlineData(ScaleBilanciaiD400.FormatOfString.ExtendedString, "d400-ext", "12.5 t N", 12.5f, UnitOfMessure.Tonne)]
        [InlineData(ScaleBilanciaiD400.FormatOfString.AutoDetect, "d400-ext", "800 kg", 800f, UnitOfMessure.Kg)]
        [InlineData(ScaleBilanciaiD400.FormatOfString.RAW, "general", "4321.5 kg", 4321.5f, UnitOfMessure.Kg)]
        public void Bilanciai_D400_reads_each_string_format(ScaleBilanciaiD400.FormatOfString format, string model, string reading,
            float amount, UnitOfMessure unit)
        {
            var provider = new FeedProvider();
            // Settings as Device.CreateScale applies them; RAW with MissingCount are its defaults.
            var scale = new ScaleBilanciaiD400(provider) { StringFormat = format, MppReplyType = ScaleBilanciaiD400.TypeOfMppReply.MissingCount };
            var weights = Record(scale);
            provider.Feed(Frames.Build(model, Reading.Parse(reading), 0));
            var e = Assert.Single(weights);
            Assert.Equal(amount, e.Weight.Amount, 3);
            Assert.Equal(unit, e.Weight.Unit);
            // In these string formats the driver must send nothing back, unlike the MPP and Vishay
            // 1300 cases.
            Assert.Empty(provider.Sent);
        }

        [Fact]
        public void Bilanciai_D400_polls_MPP_weight_and_acknowledges_it()
        {
            // The using block disposes the indicator even when an assertion fails.
            using (var indicator = new Indicator("d400-mpp", 100))
            {
                // Port 0 lets the operating system pick a free port, which is read back from Port.
                indicator.ListenTcp(0);
                indicator.Current = Reading.Parse("4321 kg N");
                // Properties not set here, such as Protocol and the automatic retrieval interval,
                // come from the setting object's own defaults.
                var setting = new ScaleBilanciaiD400Setting { StringFormat = ScaleBilanciaiD400.FormatOfString.Mpp,
                    MppReplyType = ScaleBilanciaiD400.TypeOfMppReply.Standard, RetrieveMppDataRepeatedly = true, ClearMppBeforeRetrieve = false };
                var scale = new ScaleBilanciaiD400(new TcpDataProvider("127.0.0.1", indicator.Port))
                {
                    StringFormat = setting.StringFormat, Protocol = setting.Protocol, MppReplyType = setting.MppReplyType,
                    RetrieveMppDataAutomatically = setting.RetrieveMppDataAutomatically,
                    RetrieveMppDataIntervalInMs = setting.RetrieveMppDataIntervalInMs,
                    RetrieveMppDataRepeatedly = setting.RetrieveMppDataRepeatedly, ClearMppBeforeRetrieve = setting.ClearMppBeforeRetrieve
                };
                var weights = Record(scale);
                scale.Connect();
                WaitFor(() => weights.Count >= 2);
                // The expected prefix below is eight bytes, two polls each followed by an
                // acknowledgement, so waiting for eight received bytes lets that sequence finish
                // before disposal.
                WaitFor(() => { lock (indicator.Received) return indicator.Received.Count >= 8; });
                scale.Dispose();
                // The first event must be the MPP subclass, not a plain WeightUpdatedEventArgs.
                var mpp = Assert.IsType<ScaleBilanciaiD400.MppWeightEventArgs>(weights[0]);
                Assert.Equal(ScaleBilanciaiD400.MppScaleStatus.Normal, mpp.ScaleStatus);
                Assert.Equal("NET", mpp.MppIdCode);
                Assert.Equal(4321f, mpp.Weight.Amount);
                string received;
                // Each byte maps to one char, so StartsWith compares raw bytes, including the
                // control characters.
                lock (indicator.Received) received = new string(indicator.Received.Select(b => (char)b).ToArray());
                Assert.StartsWith("MP\r\x06MP\r\x06", received);
            }
        }

        [Fact]
        public void Vishay_1300_acknowledges_good_packets_and_refuses_bad_ones()
        {
            var provider = new FeedProvider();
            var weights = Record(new ScaleVishay1300(provider));
            var packet = Frames.Build("vishay1300", Reading.Parse("3764 kg"), 5);
            // The first nine bytes form an incomplete packet; it must produce no event, and the
            // later check on Sent shows it produced no reply either.
            provider.Feed(packet.Take(9).ToArray());
            Assert.Empty(weights);
            provider.Feed(packet.Skip(9).ToArray());
            Assert.Equal(3764f, Assert.Single(weights).Weight.Amount);
            // Once the rest arrives, the reassembled packet yields exactly one event and one
            // reply.
            Assert.Equal(new byte[] { 1, 0, 3, 0x80, 5, 0x06, 0x8E }, provider.Sent);

            // Cleared so the next check sees only the reply to the corrupted packet.
            provider.Sent.Clear();
            // XOR with 0x10 flips one bit of byte 12. The driver must detect this, raise no new
            // event and send a different reply.
            packet[12] ^= 0x10;
            provider.Feed(packet);
            Assert.Single(weights);
            Assert.Equal(new byte[] { 1, 0, 3, 0x80, 5, 0x15, 0x9D }, provider.Sent);
        }

        [Fact]
        public void Tcp_provider_reads_the_indicator_and_reconnects_after_it_returns()
        {
            var indicator = new Indicator("rinstrum", 100);
            indicator.ListenTcp(0);
            // Kept so the replacement indicator can listen on the same port the provider keeps
            // dialing.
            int port = indicator.Port;
            indicator.Current = Reading.Parse("1000 kg");
            var scale = new ScaleRinstrum(new TcpDataProvider("127.0.0.1", port));
            var statuses = new List<PeripheryDeviceStatus>();
            scale.StatusChanged += (s, e) => { lock (statuses) statuses.Add(e.NewStatus); };
            try
            {
                scale.Connect();
                WaitFor(() => scale.LatestWeight.Weight.Amount == 1000f);
                Assert.Equal(PeripheryDeviceStatus.Connected, scale.Status);

                // Closing the server side must be noticed by the provider without any call from
                // the test.
                indicator.Dispose();
                WaitFor(() => scale.Status != PeripheryDeviceStatus.Connected);
                // The most recent status at this moment must be Disconnected.
                lock (statuses) Assert.Equal(PeripheryDeviceStatus.Disconnected, statuses.Last());

                indicator = new Indicator("rinstrum", 100);
                indicator.ListenTcp(port);
                indicator.Current = Reading.Parse("2000 kg");
                // The longer timeout leaves room for reconnect attempts; 2000 kg can only come
                // from the new indicator.
                WaitFor(() => scale.LatestWeight.Weight.Amount == 2000f, 15000);
                Assert.Equal(PeripheryDeviceStatus.Connected, scale.Status);
                // The provider must have passed through Reconnecting on its way back to Connected.
                lock (statuses) Assert.Contains(PeripheryDeviceStatus.Reconnecting, statuses);
            }
            finally
            {
                scale.Dispose();
                indicator.Dispose();
            }
        }

        /// <summary>
        /// Needs socat on the PATH and Unix pseudo-terminals.
        /// </summary>
        [Fact]
        public void Serial_provider_reads_frames_under_Mono_through_a_pty_pair_and_reports_the_loss()
        {
            // A GUID in "N" format (32 hex digits) keeps the link names of parallel runs from
            // colliding.
            string dir = Path.Combine(Path.GetTempPath(), "scale-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string scalePort = Path.Combine(dir, "scale"), indicatorPort = Path.Combine(dir, "indicator");
            // socat joins two raw ptys with echo off and symlinks them at the given paths, so
            // bytes written to one appear at the other.
            var socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={scalePort} pty,raw,echo=0,link={indicatorPort}") { UseShellExecute = false });
            try
            {
                // socat creates the links asynchronously, so neither end may be opened before both
                // paths exist.
                WaitFor(() => File.Exists(scalePort) && File.Exists(indicatorPort));
                using (var indicator = new Indicator("ind570", 100))
                {
                    indicator.OpenSerial(indicatorPort, 9600);
                    indicator.Current = Reading.Parse("3210 kg");
                    var scale = new ScaleMettlerToledoIND570(new SerialPortDataProvider(
                        new SerialPortSettings { PortName = scalePort, BaudRate = 9600, DataBits = 8 }));
                    scale.Connect();
                    WaitFor(() => scale.LatestWeight.Weight.Amount == 3210f);

                    // Killing socat removes the ptys under the open port; unlike the TCP case, the
                    // expected status is ErrorOccured.
                    socat.Kill();
                    WaitFor(() => scale.Status == PeripheryDeviceStatus.ErrorOccured);
                    scale.Dispose();
                }
            }
            finally
            {
                // Kills socat only if it is still running, for example when an assertion failed
                // first; the recursive delete removes any leftover links.
                if (!socat.HasExited) socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Demo_scale_plays_its_data_at_its_interval()
        {
            var scale = new ScaleDemo(new TcpDataProvider("127.0.0.1", 1)) { Settings = new ScaleDemoSetting { DataIntervalInMs = 500 } };
            scale.Settings.DemoData.Add("1900 kg");
            scale.Settings.DemoData.Add("2.1 t");
            var times = new List<DateTime>();
            var weights = Record(scale);
            // Appends without a lock, unlike Record's list.
            scale.WeightUpdated += (s, e) => times.Add(DateTime.Now);
            scale.Connect();
            // At 500 ms spacing, 1250 ms leaves room for three events: the first entry, the
            // second, then the first again after the list wraps.
            Thread.Sleep(1250);
            scale.Disconnect();
            Assert.Equal(new[] { "1900 kg", "2.1 t", "1900 kg" }, weights.Select(w => w.Weight.ToString()));
            // Two intervals of 500 ms separate the first and third events, hence the 900 to 1300
            // ms window.
            Assert.InRange((times[2] - times[0]).TotalMilliseconds, 900, 1300);
            // Disconnecting the scale must also leave its provider Disconnected.
            Assert.Equal(PeripheryDeviceStatus.Disconnected, scale.DataProvider.Status);
        }

        [Fact]
        public void WeightData_parses_prints_and_converts_as_tickets_use_it()
        {
            WeightData gross, tare, back;
            Assert.True(WeightData.TryParse("12.5 t", out gross));
            // The comma is read as a thousands separator, giving 4250 kg.
            Assert.True(WeightData.TryParse("4,250 kg", out tare));
            // 12.5 t minus 4250 kg is 8.25 t, so the tare is converted and the result keeps the
            // left operand's unit.
            var net = gross - tare;
            Assert.Equal("8.25 t", net.ToString());
            Assert.True(WeightData.TryParse(net.ToString(), out back) && back == net && back.Unit == UnitOfMessure.Tonne);
            // 8.25 t converts to 8250 kg, which prints as "8,250 kg" when the second argument is
            // true.
            Assert.Equal("8,250 kg", WeightData.GetStandardWeightText(net.ConvertTo(UnitOfMessure.Kg), true));
            // 1000 lb times 0.453592 gives 453.592 kg.
            Assert.Equal(453.592f, new WeightData(1000f, UnitOfMessure.Lb).AmountInKg, 3);
            // Adding to Zero yields the other operand's unit, not a fixed one.
            Assert.Equal(UnitOfMessure.Tonne, (WeightData.Zero + gross).Unit);
            // These comparisons work across units: 12.5 t against 4250 kg.
            Assert.True(gross > tare && tare < gross && tare != gross);

            UnitOfMessure unit;
            Assert.True(WeightData.TryParseUnitOfMeasurement("Tonnes", out unit) && unit == UnitOfMessure.Tonne);
            Assert.False(WeightData.TryParseUnitOfMeasurement("M3", out unit));
            // After a failed parse, the out unit is expected to be Kg.
            Assert.Equal(UnitOfMessure.Kg, unit);
            Assert.False(WeightData.TryParse("", out back));
        }

        [Fact]
        public void Weight_alert_rises_over_the_threshold_and_falls_back()
        {
            var provider = new FeedProvider();
            var scale = new ScaleAvery(provider) { WeightAlertThresholdInKg = 100 };
            var alerts = new List<string>();
            scale.WeightAlertActivated += (s, e) => alerts.Add("on");
            scale.WeightAlertDeactivated += (s, e) => alerts.Add("off");
            // 0.15 t is 150 kg, over 100, so one "on" is raised; 160 kg raises nothing new; 100
            // kg, equal to the threshold, counts as not over and raises "off".
            foreach (var reading in new[] { "50 kg", "0.15 t", "160 kg", "100 kg" })
                provider.Feed(Frames.Build("general", Reading.Parse(reading), 0));
            Assert.Equal(new[] { "on", "off" }, alerts);
            Assert.False(scale.WeightIsOverThreshold);
        }
    }
}
