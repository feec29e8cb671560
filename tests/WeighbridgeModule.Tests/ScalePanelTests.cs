/*
 * Tests drive the scale side panel end to end against a weight-indicator server and a Moxa ioLogik
 * server listening on loopback ports. Each test builds one Settings object and installs it both in
 * Program's private static field and in Device.Instance. It then adds scales and traffic lights to
 * that object, connects every device, and shows a ScaleDashboardView in a Form. The helpers poll
 * the panel's controls while pumping the message loop, until a condition holds or a timeout
 * passes. Dispose disconnects the devices and releases the form, because Program and
 * Device.Instance are shared static state across tests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GenLib.Configuration;
using GenLib.Periphery;
using GenLib.Periphery.Scale;
using MoxaIoLogik;
using ScaleIndicator;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Config.TrafficLight;
using WeighbridgeModule.TicketEditorViews;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The scale side panel as MainForm hosts it: settings in Program and Device, Device.ConnectAll, then a
    /// ScaleDashboardView shown in a window, against the weight-indicator and Moxa ioLogik stand-ins.
    /// </summary>
    public class ScalePanelTests : IDisposable
    {
        /// <summary>
        /// The one settings object that AddScale and AddLight grow; the constructor passes this
        /// same reference to Program and Device, so later additions reach both without being set
        /// again.
        /// </summary>
        private readonly Settings m_settings = new Settings();
        private readonly Form m_form = new Form { Width = 300, Height = 600 };

        public ScalePanelTests()
        {
            TestSite.TakeWindowsFormsContext();
            TestSite.ForgetUiThread();
            // Program's settings are set before Device's, and both are set before any test adds
            // devices or calls ConnectAll.
            SetProgramSettings(m_settings);
            Device.Instance.Settings = m_settings;
        }

        public void Dispose()
        {
            // Connections are closed before the form goes away; the last DoEvents lets messages
            // queued by the disposal run before the UI-thread record is cleared.
            Device.Instance.DisconnectAll();
            m_form.Dispose();
            Application.DoEvents();
            TestSite.ForgetUiThread();
        }

        private static void SetProgramSettings(Settings settings)
        {
            // GetField returns null if no such private static field exists, so SetValue then
            // throws; the null target is the instance argument for a static field.
            typeof(Program).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
        }

        private ScaleSettings AddScale(int indicatorPort)
        {
            // Index and name come from the current count, so the first call gives Index 1 and
            // "Scale 1", and the second gives Index 2 and "Scale 2"; only inbound traffic is
            // allowed.
            var scale = new ScaleSettings
            {
                Index = m_settings.Scales.Count + 1, Name = "Scale " + (m_settings.Scales.Count + 1), TypeOfScale = ScaleType.CustomGeneral,
                DataProviderType = DataProviderType.Tcp, TcpServerHostName = "127.0.0.1", TcpServerPort = indicatorPort,
                ValidDirections = ScaleDirection.Inbound,
            };
            m_settings.Scales.Add(scale);
            return scale;
        }

        private string AddLight(string name, int moxaPort, int red, int green)
        {
            // Channels are stored as text, and the controller address as "host:port"; the returned
            // Id is what a scale's inbound settings use to refer to this light.
            var light = new TrafficLightSettings { Name = name, RedLightChannel = red.ToString(), GreenLightChannel = green.ToString() };
            light.MoxaIoLogikSettings.IpAddr = "127.0.0.1:" + moxaPort;
            m_settings.TrafficLights.Add(light);
            return light.Id;
        }

        private ScaleDashboardView ShowDashboard(ScaleSettings scale)
        {
            // Devices are connected from the settings as they are at this point, so scales and
            // lights must be added before this helper is called.
            Device.Instance.ConnectAll();
            var view = new ScaleDashboardView { Settings = m_settings, ScaleSettings = scale, Dock = DockStyle.Fill };
            view.InitSubViews();
            m_form.Controls.Add(view);
            m_form.Show();
            Application.DoEvents();
            return view;
        }

        private static Control Find(Control root, string name)
        {
            // The search covers all descendants; Single throws if the name matches no control or
            // more than one.
            return root.Controls.Find(name, true).Single();
        }

        private static string LightsText(ScaleDashboardView view)
        {
            // Only visible children of the single TrafficLightView are used, sorted top to bottom
            // and joined with "|", so two light rows give "row1|row2".
            return string.Join("|", view.Controls.OfType<TrafficLightView>().Single().Controls.Cast<Control>()
                .Where(c => c.Visible).OrderBy(c => c.Top).Select(c => c.Text));
        }

        private static void WaitFor(Func<bool> condition, string what, int ms = 20000)
        {
            var watch = Stopwatch.StartNew();
            // Each pass pumps the message loop so UI updates run on this thread, then sleeps 20
            // ms.
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more, so one that turns true exactly at the deadline
            // still passes.
            Assert.True(condition(), "timed out waiting for " + what);
        }

        [Fact]
        public void Dashboard_shows_live_weight_motion_and_follows_the_indicator_going_away_and_back()
        {
            var indicator = new Indicator("general", 100);
            // Port 0 lets the system pick a free port, which is read back from Port and later
            // reused for the reconnection.
            indicator.ListenTcp(0);
            int port = indicator.Port;
            // With the trailing "M" the test expects the motion label to be shown; the plain
            // "12360 kg" reading below expects it hidden.
            indicator.Current = Reading.Parse("12340 kg M");
            var view = ShowDashboard(AddScale(port));
            Control weight = Find(view, "labScaleWeight"), motion = Find(view, "labMotion"), status = Find(view, "labScaleStatus");

            WaitFor(() => weight.Text == "12,340 kg" && motion.Visible && status.Text == "CONNECTED", "a moving weight");
            Assert.Equal("Scale 1", Find(view, "labName").Text);
            Assert.True(Find(view, "labTruckIsOn").Visible);
            indicator.Current = Reading.Parse("12360 kg");
            WaitFor(() => weight.Text == "12,360 kg" && !motion.Visible, "a stable weight");

            // After the indicator is gone the panel must drop the connected status and show "---";
            // a new indicator on the same port must be picked up again without any call from the
            // test.
            indicator.Dispose();
            WaitFor(() => status.Text != "CONNECTED" && weight.Text == "---", "the lost connection");
            using (var back = new Indicator("general", 100))
            {
                back.ListenTcp(port);
                back.Current = Reading.Parse("0 kg");
                WaitFor(() => status.Text == "CONNECTED" && weight.Text == "0 kg", "the connection back");
            }
        }

        [Fact]
        public void Truck_on_the_scale_turns_both_lights_red_and_leaving_turns_the_entry_light_green()
        {
            using (var moxa = new MoxaIoLogikServer())
            using (var indicator = new Indicator("general", 100))
            {
                moxa.Start(0);
                indicator.ListenTcp(0);
                indicator.Current = Reading.Parse("0 kg");
                // No beep: the lights still go by the scale's weight threshold (100 kg by default).
                var scale = AddScale(indicator.Port);
                // Entry uses channel 0 for red and 1 for green; Exit uses 2 for red and 3 for
                // green.
                scale.InboundSettings.IdOfTrafficLightBeforeScale = AddLight("Entry", moxa.Port, 0, 1);
                scale.InboundSettings.IdOfTrafficLightAfterScale = AddLight("Exit", moxa.Port, 2, 3);
                var view = ShowDashboard(scale);
                WaitFor(() => Device.Instance.Scales[0].Status == PeripheryDeviceStatus.Connected
                    && m_settings.TrafficLights.All(l => Device.Instance.FindTrafficLight(l.Id).Status == PeripheryDeviceStatus.Connected), "the devices");
                // The controllers have started once the empty scale has let the truck in.
                WaitFor(() => LightsText(view) == "● Entry \"Entry\": GREEN|● Exit \"Exit\": RED", "the empty scale's lights");

                indicator.Current = Reading.Parse("20000 kg");
                // Relay 0 on and 1 off means Entry shows red, and relay 2 on and 3 off means Exit
                // shows red; the panel text must agree with the relays.
                WaitFor(() => moxa.GetRelay(0) == 1 && moxa.GetRelay(1) == 0 && moxa.GetRelay(2) == 1 && moxa.GetRelay(3) == 0
                    && LightsText(view) == "● Entry \"Entry\": RED|● Exit \"Exit\": RED", "both lights red");

                // The truck has gone; some mud stays on the deck, under the threshold.
                indicator.Current = Reading.Parse("60 kg");
                // At 60 kg, below the threshold, Entry switches to green (relay 0 off, relay 1 on)
                // while Exit keeps red (relay 2 on).
                WaitFor(() => moxa.GetRelay(0) == 0 && moxa.GetRelay(1) == 1 && moxa.GetRelay(2) == 1
                    && LightsText(view) == "● Entry \"Entry\": GREEN|● Exit \"Exit\": RED", "the entry light green");

                // The controller goes away: the next switch fails, and the panel shows why.
                moxa.Dispose();
                indicator.Current = Reading.Parse("20000 kg");
                var entry = Device.Instance.FindTrafficLight(scale.InboundSettings.IdOfTrafficLightBeforeScale);
                // The failed switch leaves an error on the entry light, and that error text takes
                // the place of the state in the first panel row.
                WaitFor(() => !string.IsNullOrEmpty(entry.LastError) && LightsText(view).StartsWith("● Entry \"Entry\": " + entry.LastError + "|"), "the failed switch");
            }
        }

        [Fact]
        public void A_truck_already_on_the_scale_when_the_lights_connect_keeps_both_lights_red()
        {
            using (var moxa = new MoxaIoLogikServer())
            using (var indicator = new Indicator("general", 100))
            {
                moxa.Start(0);
                indicator.ListenTcp(0);
                // The weight is already 5000 kg before anything connects, so the first state the
                // lights take must be red on both sides.
                indicator.Current = Reading.Parse("5000 kg");
                var scale = AddScale(indicator.Port);
                scale.InboundSettings.IdOfTrafficLightBeforeScale = AddLight("Entry", moxa.Port, 0, 1);
                scale.InboundSettings.IdOfTrafficLightAfterScale = AddLight("Exit", moxa.Port, 2, 3);
                var view = ShowDashboard(scale);
                WaitFor(() => moxa.GetRelay(0) == 1 && moxa.GetRelay(1) == 0 && moxa.GetRelay(2) == 1 && moxa.GetRelay(3) == 0
                    && LightsText(view) == "● Entry \"Entry\": RED|● Exit \"Exit\": RED", "both lights red");
            }
        }

        [Fact]
        public void Unreachable_light_controller_shows_its_error_in_the_panel()
        {
            // Binding to port 0 and stopping at once yields a loopback port with nothing
            // listening, so connections to the light controller fail.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int deadPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var scale = AddScale(0);
            // The scale type is switched to Demo, so no indicator server is needed for this scale.
            scale.TypeOfScale = ScaleType.Demo;
            string id = scale.InboundSettings.IdOfTrafficLightBeforeScale = AddLight("Entry", deadPort, 0, 1);
            var view = ShowDashboard(scale);

            var light = Device.Instance.FindTrafficLight(id);
            // The panel row shows the light's LastError in place of a state once the light reports
            // NotConnected.
            WaitFor(() => light.Status == PeripheryDeviceStatus.NotConnected && !string.IsNullOrEmpty(light.LastError)
                && LightsText(view) == "● Entry \"Entry\": " + light.LastError, "the error");
        }

        [Fact]
        public void MultiScaleView_selects_a_scale_by_id_and_stays_empty_without_settings()
        {
            // With no program settings, a new MultiScaleView has no selected scale.
            SetProgramSettings(null);
            Assert.Null(new MultiScaleView().SelectedScale);

            SetProgramSettings(m_settings);
            var first = AddScale(0);
            var second = AddScale(0);
            first.TypeOfScale = second.TypeOfScale = ScaleType.Demo;
            Device.Instance.ConnectAll();
            using (var view = new MultiScaleView())
            {
                int changes = 0;
                view.SelectedScaleChanged += (s, e) => changes++;

                // An upper-cased id still selects the second scale, so id matching ignores case.
                view.SelectScale(second.Id.ToUpper());
                Assert.Same(second, view.SelectedScale.Settings);
                view.SelectScale(second.Id);
                view.SelectScale(null);
                Assert.Null(view.SelectedScale);
                // Two changes are counted: selecting the second scale and clearing to null;
                // selecting the already selected scale again raises no event.
                Assert.Equal(2, changes);
            }
        }
    }
}
