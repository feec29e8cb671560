/*
 * Drives the settings dialog end to end on copies of the program's live settings. Each test picks
 * categories in the list, fills the editors' controls found by name, and presses OK or Cancel. It
 * then checks the editor's Settings and InstallationSettings, and checks that Program's own values
 * kept what TestSite set. A click that opens a modal window blocks the test thread, so WhileOpen
 * runs the click while a timer on the same message loop hands each newly opened form to a handler
 * and collects message box texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GenLib.Configuration;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.PaymentTerminal;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The settings dialog (ConfigEditor) as the login screen opens it: over copies of Program's settings, driven
    /// through its category list, the editors' controls (named after their labels) and its Save/Cancel buttons.
    /// Message boxes and the camera dialog are answered from a timer while they are open.
    /// </summary>
    public class SettingsEditorTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in textual order, so this site installs fresh Program settings
        /// (Company "DEMO", no scales) before m_editor reads them below.
        /// </summary>
        private readonly TestSite m_site = new TestSite();
        /// <summary>
        /// The editor gets the values CopyFrom returns; tests read results from m_editor and assert
        /// separately that Program's own settings kept their set-up values.
        /// </summary>
        private readonly ConfigEditor m_editor = new ConfigEditor
        {
            Settings = General.CopyFrom(Program.Settings),
            InstallationSettings = General.CopyFrom(Program.InstallationSettings),
        };

        public SettingsEditorTests()
        {
            // Shown modelessly so the test thread keeps running; DoEvents processes the pending
            // load and layout messages before the first Find.
            m_editor.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            m_editor.Dispose();
            m_site.Dispose();
        }

        /// <summary>
        /// Searches the whole control tree by Name; Single throws when no control or more than one
        /// has the name, so a renamed or duplicated control stops the test at the lookup.
        /// </summary>
        private static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Selecting the item switches the dialog's page; after DoEvents the page's editor is taken
        /// as the first child of panelContent, so the indexes used below depend on the order of the
        /// list's items.
        /// </summary>
        private Control Category(int index)
        {
            Find<ListView>(m_editor, "listCategory").Items[index].Selected = true;
            Application.DoEvents();
            return Find<Panel>(m_editor, "panelContent").Controls[0];
        }

        /// <summary>
        /// PerformClick runs the click handler synchronously; DoEvents then processes what it
        /// posted.
        /// </summary>
        private void Click(Control root, string button)
        {
            Find<Button>(root, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Runs action; each window it opens is given to handle. Returns the texts of the message boxes among them.
        /// </summary>
        private static List<string> WhileOpen(Action action, Action<Form> handle)
        {
            // Windows already open, the dialog itself included, are marked seen so that only forms
            // opened during action reach handle.
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var texts = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, which keeps running
            // inside a ShowDialog or message box that action starts, so forms can be answered
            // while action is blocked.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // seen.Add returns true only the first time a form appears, so each form is
                    // handled once; ToList takes a snapshot because handle may close forms and
                    // change OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(seen.Add).ToList())
                    {
                        // Message boxes are recognised by a private msgbox_text field; other forms
                        // give null and add no text.
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null) texts.Add((string)text.GetValue(form));
                        handle(form);
                    }
                };
                timer.Start();
                // Runs synchronously; the using block disposes the timer once action returns, so
                // no tick fires afterwards.
                action();
            }
            return texts;
        }

        /// <summary>
        /// Every window opened meanwhile is answered with the button whose caption equals answer;
        /// First throws if a window has no such button.
        /// </summary>
        private static List<string> Answering(string answer, Action action)
        {
            return WhileOpen(action, box => box.Controls.OfType<Button>().First(b => b.Text == answer).PerformClick());
        }

        [Fact]
        public void EveryCategoryEditsAndSaveKeepsTheValues()
        {
            // Company belongs to the installation settings, so it is asserted on
            // InstallationSettings rather than Settings.
            Find<TextBox>(Category(0), "Company").Text = "ACME";

            var scales = Category(1);
            Click(scales, "Add scale");
            Find<TextBox>(scales, "Name").Text = "North";
            var type = Find<ComboBox>(scales, "Scale type");
            // The item's index is found by its display text via GetItemText, so the asserted
            // ScaleType comes from the editor's own mapping of items to values.
            type.SelectedIndex = type.Items.Cast<object>().Select(type.GetItemText).ToList().IndexOf("Avery");
            Find<ComboBox>(scales, "Connection").SelectedItem = DataProviderType.Tcp;
            Find<TextBox>(scales, "TCP host").Text = "127.0.0.1";
            // The light is added on the same page as the scale, so the inbound light box below can
            // offer it.
            Click(scales, "Add light");
            Find<TextBox>(scales, "Controller address (host:port)").Text = "127.0.0.1:8082";
            Find<TextBox>(scales, "Red light relay").Text = "0";
            Find<TextBox>(scales, "Green light relay").Text = "1";
            // The final assert expects index 1 to give the Id of TrafficLights[0], the one light
            // added above.
            Find<ComboBox>(scales, "Inbound: light before the scale").SelectedIndex = 1;

            var cameras = Category(2);
            // The click opens the camera dialog modally; the handler chooses an IP camera, enters
            // its address and presses save, which must close the dialog for the click to return.
            WhileOpen(() => Click(cameras, "Add..."), dlg =>
            {
                Find<RadioButton>(dlg, "radIpCamera").Checked = true;
                Find<TextBox>(dlg, "txtIpCamUri").Text = "http://127.0.0.1:8081/";
                Find<Button>(dlg, "btnSave").PerformClick();
            });

            // Checking the first item is what links the camera to the scale: the asserts expect
            // one LinkedCameras entry with ForANPR true and ShowInSidePanel false.
            Find<CheckedListBox>(Category(3), "Read number plates").SetItemChecked(0, true);
            // The page is fetched again after the add so the text box lookup searches the editor
            // now in the panel.
            Click(Category(4), "Add PC-EFTPOS");
            Find<TextBox>(Category(4), "EFT-Client address").Text = "127.0.0.1";
            Find<ComboBox>(Category(5), "Default printer").Text = "Office";
            // Category 6 is only visited; leaving it must pass the page's check with nothing
            // entered.
            Category(6);
            Find<NumericUpDown>(Category(7), "Show tickets of the last (days)").Value = 30;
            // OK sets DialogResult and hides the dialog, which the next two asserts check.
            Click(m_editor, "btnOk");

            Assert.Equal(DialogResult.OK, m_editor.DialogResult);
            Assert.False(m_editor.Visible);
            var s = m_editor.Settings;
            Assert.Equal("ACME", m_editor.InstallationSettings.Company);
            Assert.Equal("127.0.0.1:8082", s.TrafficLights.Single().MoxaIoLogikSettings.IpAddr);
            var scale = s.Scales.Single();
            // Scales and cameras are expected to be numbered from 1, and the inbound light to be
            // the added light's Id.
            Assert.Equal(new object[] { "North", 1, ScaleType.Avery, DataProviderType.Tcp, "127.0.0.1", s.TrafficLights[0].Id },
                new object[] { scale.Name, scale.Index, scale.TypeOfScale, scale.DataProviderType, scale.TcpServerHostName, scale.InboundSettings.IdOfTrafficLightBeforeScale });
            var camera = s.Cameras.Single();
            Assert.Equal(new object[] { "http://127.0.0.1:8081/", true, 1 }, new object[] { camera.DevicePath, camera.IsIpCamera, camera.Index });
            var link = scale.InboundSettings.LinkedCameras.Single();
            Assert.Equal(new object[] { camera.DevicePath, true, false }, new object[] { link.CameraDevicePath, link.ForANPR, link.ShowInSidePanel });
            Assert.Equal("127.0.0.1", ((PcEftPOSSettings)s.PosTerminals.Single()).IpAddress);
            Assert.Equal("Office", s.DefaultPrinter);
            Assert.Equal(30, s.DisplayTicketsUpdatedInDays);
            // Program's scale list is still empty and its company still "DEMO", so the saved
            // values went only to the editor's copies.
            Assert.Empty(Program.Settings.Scales);
            Assert.Equal("DEMO", Program.InstallationSettings.Company);
        }

        [Fact]
        public void CancelAsksBeforeDiscardingAndLeavesTheLiveSettings()
        {
            Find<TextBox>(Category(0), "Company").Text = "ACME";

            // No keeps the dialog open with the edit; the list returned holds the one message box
            // shown.
            var asked = Answering("No", () => Click(m_editor, "btnCancel"));
            Assert.Equal(new[] { "Are you sure to discard the changes?" }, asked);
            Assert.True(m_editor.Visible);

            // Yes closes the dialog with Cancel, and the live company is still "DEMO".
            Answering("Yes", () => Click(m_editor, "btnCancel"));
            Assert.Equal(DialogResult.Cancel, m_editor.DialogResult);
            Assert.False(m_editor.Visible);
            Assert.Equal("DEMO", Program.InstallationSettings.Company);
        }

        [Fact]
        public void AnInvalidValueIsRefusedWithTheEditorsMessageAndTheDialogStaysOpen()
        {
            // A non-numeric site number; OK shows the editor's message and the dialog stays
            // visible.
            Find<TextBox>(Category(0), "Site number").Text = "North";
            var refused = Answering("OK", () => Click(m_editor, "btnOk"));
            Assert.Equal(new[] { "The site number must be a number, e.g. 400.0." }, refused);
            Assert.True(m_editor.Visible);
            // Leaving the panel is refused too, and the list goes back to it.
            Answering("OK", () => Category(1));
            // The refused page change puts the selection back on the first item.
            Assert.True(Find<ListView>(m_editor, "listCategory").Items[0].Selected);
            // A valid value lets the list move on to the scales page.
            Find<TextBox>(Category(0), "Site number").Text = "400.0";

            var scales = Category(1);
            // A light with no controller address; its message is prefixed with the light's default
            // name.
            Click(scales, "Add light");
            refused = Answering("OK", () => Click(m_editor, "btnOk"));
            Assert.Equal(new[] { "Traffic light \"Traffic light 1\": The IP address of the controller is empty." }, refused);
            // Remove inside the "Traffic lights" container takes the light out again, so the next
            // refusal comes from the payment terminal.
            Click(Find<Control>(scales, "Traffic lights"), "Remove");

            Click(Category(4), "Add PC-EFTPOS");
            refused = Answering("OK", () => Click(m_editor, "btnOk"));
            Assert.Equal(new[] { "PC-EFTPOS terminal \"PC-EFTPOS\": enter the address of its EFT-Client and a port from 1 to 65535." }, refused);
            Click(Category(4), "Remove");
            Click(Category(4), "Add SmartPay");
            // Clearing the URL makes its check fail whatever the box held when the terminal was
            // added.
            Find<TextBox>(Category(4), "SmartPay cloud URL").Text = "";
            refused = Answering("OK", () => Click(m_editor, "btnOk"));
            Assert.Equal(new[] { "SmartPay terminal \"SmartPay\": enter the SmartPay cloud URL, e.g. https://api.smart-connect.cloud/." }, refused);
            Assert.True(m_editor.Visible);
            // Refused saves wrote nothing to Settings: no traffic light reached it.
            Assert.Empty(m_editor.Settings.TrafficLights);
        }

        [Fact]
        public void ASmartPayRegisterPairsWithTheTerminalsCodeAndAWrongCodeIsRefusedWithTheCloudsMessage()
        {
            // Makes posts to the Windows Forms context run on this test's thread, which the
            // pairing wait below pumps.
            TestSite.TakeWindowsFormsContext();
            using (var cloud = new SmartPayCloud.SmartPayCloudServer("123456"))
            {
                cloud.Start(0);
                var pos = Category(4);
                Click(pos, "Add SmartPay");
                Find<TextBox>(pos, "SmartPay cloud URL").Text = "http://127.0.0.1:" + cloud.Port + "/";
                Find<TextBox>(pos, "Register name").Text = "Weighbridge 1";
                // Types the code, clears the result label, clicks pair, then pumps messages until
                // the label shows something other than empty or "Pairing...", or 20 s pass, and
                // returns the label's text.
                Func<string, string> pair = code =>
                {
                    Find<TextBox>(pos, "Pairing code").Text = code;
                    Label result = Find<Label>(pos, "Pairing result");
                    result.Text = "";
                    Click(pos, "Pair with the terminal");
                    DateTime end = DateTime.Now.AddSeconds(20);
                    while ((result.Text == "" || result.Text == "Pairing...") && DateTime.Now < end) Application.DoEvents();
                    return result.Text;
                };
                // The wrong code is tried first; the right code must still pair afterwards.
                Assert.Equal("Pairing code \"654321\" is not valid for this terminal.", pair("654321"));
                Assert.Equal("The register is paired with the terminal.", pair("123456"));
                Click(m_editor, "btnOk");
                var smartPay = (SmartPayPosSettings)m_editor.Settings.PosTerminals.Single();
                Assert.Equal(new[] { "http://127.0.0.1:" + cloud.Port + "/", "Weighbridge 1" }, new[] { smartPay.Url, smartPay.Register.Name });
                // GetStatusAsync runs on a pool thread, so its awaits do not wait for this thread,
                // which .Result blocks.
                var status = System.Threading.Tasks.Task.Run(() => Model.PaymentTerminal.SmartPay.SmartPayTerminal.Create(smartPay).GetStatusAsync()).Result;
                Assert.Equal(Model.PaymentTerminal.TerminalStatus.Ready, status.Status);
            }
            // Clears ThreadMarshaller's remembered UI thread so the next test's thread can take
            // that role.
            TestSite.ForgetUiThread();
        }
    }
}
