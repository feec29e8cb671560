using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Periphery;
using GenLib.Configuration;
using GenLib.Periphery.Scale;
using MoxaIoLogik;
using ScaleIndicator;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Config.TrafficLight;
using WeighbridgeModule.ExtDriverViews;
using WeighbridgeModule.Model;
using WeighbridgeModule.TicketEditorViews;
using WeighbridgeModule.ViewModel;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The ticket window on the view models MainViewModel makes, against the server stand-in's seed data, a
    /// weight-indicator stand-in as the site's scale and a Moxa ioLogik stand-in for its lights. The dialogs the
    /// window opens are answered by the handlers each test queues; message boxes are answered Yes.
    /// </summary>
    public class TicketWindowTests : IDisposable
    {
        /// <summary>
        /// Created first, so the data folder and Program's settings are fresh before the login in
        /// the constructor.
        /// </summary>
        private readonly TestSite m_site = new TestSite();
        /// <summary>
        /// The scale's source: whatever Current holds is the weight the scale reports.
        /// </summary>
        private readonly Indicator m_indicator = new Indicator("general", 100);
        private readonly MoxaIoLogikServer m_moxa = new MoxaIoLogikServer();
        private readonly MainViewModel m_vm;
        /// <summary>
        /// Ticks on this thread's message loop, which also runs inside each ShowDialog, so queued
        /// handlers can answer a modal dialog while the test thread is blocked in the click that
        /// opened it.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_answer = new System.Windows.Forms.Timer { Interval = 50 };
        /// <summary>
        /// Handlers keyed by exact form type, in the order Answer queued them; a handler stays
        /// queued until it returns true.
        /// </summary>
        private readonly List<KeyValuePair<Type, Func<Form, bool>>> m_dialogs = new List<KeyValuePair<Type, Func<Form, bool>>>();
        /// <summary>
        /// Answered message boxes as "caption: text", plus notes of dialogs aborted for waiting too
        /// long.
        /// </summary>
        private readonly List<string> m_messages = new List<string>();
        /// <summary>
        /// When each modal form was first seen, for the 45 s limit.
        /// </summary>
        private readonly Dictionary<Form, DateTime> m_opened = new Dictionary<Form, DateTime>();
        private readonly ScaleSettings m_scale;

        public TicketWindowTests()
        {
            m_indicator.ListenTcp(0);
            // A zero reading until a test sets its own with SetScale.
            m_indicator.Current = Reading.Parse("0 kg");
            m_moxa.Start(0);
            // LoginAsync runs on a pool thread while .Result blocks here, so its awaits do not
            // need this thread.
            m_vm = Task.Run(() => m_site.LoginAsync()).Result.SessionViewModel;
            TestSite.WaitForDownloads(m_vm.Session);
            // A download at login now and then gets "(401) Unauthorized" (see the report); those lists are loaded again.
            if (m_vm.Session.WasteTypesWithPrice.Count == 0) m_vm.Session.LoadPrices();
            // The Prices download joins its waste types with the local ones while the WasteTypes download, running beside
            // it, may still be saving them; joined then, a waste type lacks its instructions and questions. They are joined again.
            else m_vm.Session.LoadWasteTypesWithPrice();
            // Vendors are reloaded when sub-location 400.001 is missing or does not list MSW,
            // which NewTicket chooses.
            if (!m_vm.Session.SubLocations.Any(v => v.Id == "400.001" && (v.WasteTypes ?? "").Contains("MSW"))) m_vm.Session.LoadVendors(true);
            // Suburbs are reloaded when none arrived, since the booking and suburb steps look
            // names up in them.
            if (m_vm.Session.Suburbs.Count == 0) m_vm.Session.LoadSuburbs(true);

            // Binds this thread to the Windows Forms context and makes ThreadMarshaller take it as
            // the UI thread anew, since each test runs its windows on its own thread.
            TestSite.TakeWindowsFormsContext();
            TestSite.ForgetUiThread();
            // The first test expects green as relay 3 on and relay 2 off.
            var exit = new TrafficLightSettings { Name = "Exit", RedLightChannel = "2", GreenLightChannel = "3" };
            exit.MoxaIoLogikSettings.IpAddr = "127.0.0.1:" + m_moxa.Port;
            Program.Settings.TrafficLights.Add(exit);
            m_scale = new ScaleSettings
            {
                Index = 1, Name = "Scale 1", TypeOfScale = ScaleType.CustomGeneral, DataProviderType = DataProviderType.Tcp,
                TcpServerHostName = "127.0.0.1", TcpServerPort = m_indicator.Port, ValidDirections = ScaleDirection.Inbound | ScaleDirection.Outbound,
            };
            // The exit light is the inbound light after the scale; the first test checks it turns
            // green once an inbound ticket is saved.
            m_scale.InboundSettings.IdOfTrafficLightAfterScale = exit.Id;
            Program.Settings.Scales.Add(m_scale);
            // The device layer takes the live settings and connects the scale and the light;
            // WaitFor pumps messages until both report Connected or 30 s pass.
            Device.Instance.Settings = Program.Settings;
            Device.Instance.ConnectAll();
            WaitFor(() => Device.Instance.Scales[0].Status == PeripheryDeviceStatus.Connected
                && Device.Instance.FindTrafficLight(exit.Id).Status == PeripheryDeviceStatus.Connected);

            m_answer.Tick += AnswerDialogs;
            m_answer.Start();
            // Waits for the session's first upload pass to end before any ticket is saved, so that
            // pass cannot overlap a test's edits.
            TestSite.WaitForFirstUploadPass(m_vm.Session);
        }

        public void Dispose()
        {
            // The session's upload timer arms itself again after a pass with tickets; it must not outlive the test.
            m_vm.Session.AutoUploadModifiedTickets = false;
            // Gives an upload about to start time to begin, so the wait for UploadInProgress to
            // clear covers it too.
            Thread.Sleep(1500);
            WaitFor(() => !m_vm.Session.UploadInProgress);
            m_answer.Dispose();
            // Devices are disconnected first, then every open form, including dialogs a test left
            // open, is disposed so none carries into the next test.
            Device.Instance.DisconnectAll();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            Application.DoEvents();
            m_site.Dispose();
            m_indicator.Dispose();
            m_moxa.Dispose();
            // Clears the remembered UI thread, which the next test's constructor takes for its own
            // thread.
            TestSite.ForgetUiThread();
        }

        void AnswerDialogs(object sender, EventArgs e)
        {
            // Only visible forms; ToList takes a snapshot because answering closes forms and
            // changes OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            {
                // Message boxes are recognised by type name; setting DialogResult closes a modal
                // form, so each is answered Yes and its caption and private text are recorded.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    m_messages.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.DialogResult = DialogResult.Yes;
                    continue;
                }
                // A dialog nobody answers fails the test instead of hanging it.
                if (form.Modal && !m_opened.ContainsKey(form)) m_opened[form] = DateTime.Now;
                // After 45 s the dialog is closed with Abort, so the blocked click returns, and a
                // note goes into m_messages.
                if (form.Modal && DateTime.Now - m_opened[form] > TimeSpan.FromSeconds(45))
                {
                    m_messages.Add("Unanswered: " + form.Text);
                    form.DialogResult = DialogResult.Abort;
                    continue;
                }
                // Takes the first queued handler for this exact type and removes it before the
                // call. A handler may queue another for the same type, as the search dialogs do,
                // and that one is only tried on a later tick. A handler that returns false goes
                // back at its old position.
                int i = m_dialogs.FindIndex(d => d.Key == form.GetType());
                // Only modal forms are answered, so a modeless window of a queued type, such as a
                // TicketEditorForm shown by Show, is left to the test.
                if (i >= 0 && form.Modal)
                {
                    var handler = m_dialogs[i].Value;
                    m_dialogs.RemoveAt(i);
                    if (!handler(form)) m_dialogs.Insert(i, new KeyValuePair<Type, Func<Form, bool>>(form.GetType(), handler));
                }
            }
        }

        /// <summary>
        /// The next dialog of this kind is answered by the handler, called on every tick until it returns true.
        /// </summary>
        void Answer<T>(Func<T, bool> handler) where T : Form
        {
            // Matching compares the exact type, so a subclass of T is not matched.
            m_dialogs.Add(new KeyValuePair<Type, Func<Form, bool>>(typeof(T), f => handler((T)f)));
        }

        /// <summary>
        /// Pumps messages every 20 ms for up to 30 s and returns the condition's last value, for
        /// callers to assert on.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Waits until the connected scale reports exactly the new amount in kg, so a following
        /// click reads the new weight.
        /// </summary>
        void SetScale(string reading)
        {
            m_indicator.Current = Reading.Parse(reading);
            WeightData expected = new WeightData(m_indicator.Current.Amount, UnitOfMessure.Kg);
            Assert.True(WaitFor(() => Device.Instance.Scales[0].LatestWeight.Weight == expected));
        }

        static T Find<T>(Control root, string name) where T : Control
        {
            // Takes the first match of type T, so a control of another type with the same name is
            // skipped.
            return root.Controls.Find(name, true).OfType<T>().First();
        }

        /// <summary>
        /// Posts the click instead of running it, so the current tick ends first and the dialog the
        /// click opens is answered on a later tick.
        /// </summary>
        static void Later(Control root, string name)
        {
            root.BeginInvoke(new Action(() => Find<Button>(root, name).PerformClick()));
        }

        /// <summary>
        /// Waits for the charge being recalculated: the view model drops a recalculation asked for meanwhile.
        /// </summary>
        static void Settle(Control root)
        {
            // Reads the private _updatingTotalCharge flag of the form's view model and waits while
            // it is set; a form that is not a ticket editor is not waited on.
            var vm = (root.FindForm() as TicketEditorForm)?.ViewModel;
            var updating = typeof(TicketViewModel).GetField("_updatingTotalCharge", BindingFlags.NonPublic | BindingFlags.Instance);
            if (vm != null) WaitFor(() => !(bool)updating.GetValue(vm));
        }

        static void Click(Control root, string name)
        {
            Settle(root);
            Button button = Find<Button>(root, name);
            // The failure message appends the validation label, billing details, service function
            // and customer number, to help tell why the button is unusable.
            Assert.True(button.Enabled && button.Visible, name + " is usable: " + root.FindForm().Controls.Find("labValidation", true).FirstOrDefault()?.Text + (root.FindForm() as TicketEditorForm)?.ViewModel.Ticket.BillingDetails + (root.FindForm() as TicketEditorForm)?.ViewModel.Ticket.ServiceFunction + (root.FindForm() as TicketEditorForm)?.ViewModel.Ticket.CustomerNumber);
            button.PerformClick();
            Application.DoEvents();
            Settle(root);
        }

        /// <summary>
        /// Picks an item as a user does (SelectionChangeCommitted).
        /// </summary>
        static void Choose<T>(Control root, string name, Func<T, bool> match)
        {
            Settle(root);
            ComboBox box = Find<ComboBox>(root, name);
            // First throws if no item matches; setting SelectedItem from code does not raise
            // SelectionChangeCommitted.
            box.SelectedItem = box.Items.Cast<T>().First(match);
            // The protected OnSelectionChangeCommitted is invoked by reflection so handlers bound
            // to a user's pick run as well.
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
            Application.DoEvents();
            Settle(root);
        }

        /// <summary>
        /// Types the weight in the unit the box shows.
        /// </summary>
        static void TypeWeight(ManualWeightInputForm form, float kg)
        {
            // The kg amount is converted to the unit the form shows and written with the invariant
            // culture, so the decimal separator is always a point.
            Find<TextBox>(form, "txtWeight").Text = new WeightData(kg, UnitOfMessure.Kg).ConvertTo(form.Weight.Unit).Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Find<Button>(form, "btnOk").PerformClick();
        }

        TicketEditorForm Show(TicketViewModel vm)
        {
            // Shown modelessly, so AnswerDialogs leaves it alone and the test drives it directly.
            var form = new TicketEditorForm { ViewModel = vm };
            form.Show();
            Application.DoEvents();
            return form;
        }

        TicketEditorForm NewTicket(string truck, string wasteType)
        {
            // An inbound ticket for the truck; with a waste type given, that type and sub-location
            // 400.001 are chosen as a user would, and null leaves both as the new ticket set them.
            TicketEditorForm form = Show(m_vm.AddTicket(truck, 0, null, ScaleDirection.Inbound));
            if (wasteType == null) return form;
            Choose<WasteType>(form, "cmbWasteType", w => w.Code == wasteType);
            Choose<Vendor>(form, "cmbSubLocation", v => v.Id == "400.001");
            return form;
        }

        static void Save(TicketEditorForm form, string button = "btnSave")
        {
            Click(form, button);
            // Saving closes the form with OK; otherwise the view model's saving errors become the
            // failure message.
            Assert.True(WaitFor(() => form.DialogResult == DialogResult.OK), string.Join("\n", form.ViewModel.ValidationResultForSaving.GetAllErrorMessages()));
        }

        /// <summary>
        /// The first weight of TRK001 from the scale, no out weight yet, saved.
        /// </summary>
        string SaveFirstWeight(string weight)
        {
            // The in weight comes from the scale; the out weight is typed as 0 through the dialog
            // that btnModifyWeightOut opens, answered by the handler queued just before.
            SetScale(weight);
            using (TicketEditorForm form = NewTicket("TRK001", "MSW"))
            {
                Choose<ContainerType>(form, "cmbContainerType", c => c.Code == "SKIP");
                Find<TextBox>(form, "txtPONum").Text = "PO-1";
                Click(form, "btnUpdateWeightIn");
                Answer<ManualWeightInputForm>(f => { TypeWeight(f, 0); return true; });
                Click(form, "btnModifyWeightOut");
                Save(form);
                form.ViewModel.Dispose();
                // The number is read from the ticket object after the view model is disposed.
                return form.ViewModel.Ticket.TicketNumber;
            }
        }

        string ServerTicket(string number)
        {
            // A ticket counts as uploaded once its number appears in quotes in the server copy's
            // booking file; until then the result is null.
            return File.ReadAllText(Path.Combine(m_site.ServerFolder, "landfill.booking.json")).Contains("\"" + number + "\"") ? number : null;
        }

        [Fact]
        public void ANewTicketWeighsInFromTheScaleTakesCustomerPriceSuburbPoBookingAndRouteSavesUploadsAndTurnsTheExitLightGreen()
        {
            SetScale("12340 kg");
            TicketEditorForm form = NewTicket("TRK001", "MSW");
            TicketViewModel vm = form.ViewModel;
            Click(form, "btnUpdateWeightIn");
            Assert.Equal(12340f, vm.Ticket.WeightIn.AmountInKg);
            Assert.Equal(TicketWeightSource.ScaleIndicator, vm.Ticket.WeightInSource);

            // The prices fill in after the dialog opens, so the handler returns false until one is
            // there, then picks the first and confirms.
            Answer<CustomerSearchForm>(f =>
            {
                var prices = Find<ListBox>(f, "lstPrices");
                if (prices.Items.Count == 0) return false;
                prices.SelectedIndex = 0;
                Find<Button>(f, "btnOk").PerformClick();
                return true;
            });
            Click(form, "btnEditCustomer");
            Assert.True(WaitFor(() => vm.Ticket.CustomerNumber == 1001 && vm.Ticket.GetEmbeddedRate()?.PriceCode == "MSW-ACME"));

            // Linking booking 5001.1 brings its PO number and suburb; unlinking asks for
            // confirmation, which the timer answers Yes.
            LinkBooking(form, "5001.1");
            Assert.Equal("5001.1", vm.Ticket.BookingNum);
            Assert.True(WaitFor(() => vm.Ticket.PONumber == "PO-1001" && vm.Ticket.SuburbName == "Northside"));
            Click(form, "btnUnlinkBooking");
            Assert.Contains("Please confirm: Unlink the booking?", m_messages);
            Assert.True(string.IsNullOrEmpty(vm.Ticket.BookingNum));
            // The filter "South" leaves Southside as the first suburb.
            Answer<SuburbSelectForm>(f => { Find<TextBox>(f, "txtFilter").Text = "South"; Find<ListBox>(f, "lstSuburbs").SelectedIndex = 0; Find<Button>(f, "btnOk").PerformClick(); return true; });
            Click(form, "btnSuburb");
            Assert.Equal("Southside", vm.Ticket.SuburbName);
            Find<TextBox>(form, "txtPONum").Text = "PO-77";

            var routes = Find<ListView>(form, "routeList");
            Assert.True(WaitFor(() => routes.Items.Count > 0));
            // The first route's Tag is the id that saving stores in RouteSumId.
            routes.Items[0].Selected = true;
            Save(form);
            Assert.Equal(TicketStatus.Open, vm.Ticket.Status);
            Assert.Equal(new[] { "PO-77", (string)routes.Items[0].Tag }, new[] { vm.Ticket.PONumber, vm.Ticket.RouteSumId });
            // Saving the inbound ticket switches the exit light to green.
            Assert.True(WaitFor(() => m_moxa.GetRelay(3) == 1 && m_moxa.GetRelay(2) == 0), "the exit light turns green");

            string number = vm.Ticket.TicketNumber;
            vm.Dispose();
            form.Dispose();
            // A search of open local tickets must list the saved one before the upload is started.
            m_vm.Filter.OpenTicketsOnly = true;
            Task search = m_vm.SearchLocalTickets();
            Assert.True(WaitFor(() => search.IsCompleted));
            Assert.Contains(m_vm.Tickets, t => t.TicketNumber == number);
            m_vm.Session.StartUploadModifiedTickets();
            Assert.True(WaitFor(() => ServerTicket(number) != null), "the ticket reaches the server");
        }

        [Fact]
        public void ATicketWhoseRouteHasAnImpossibleDateOpensWithTheDateShownAsNA()
        {
            TicketViewModel vm = m_vm.AddTicket("TRK001", 0, null, ScaleDirection.Inbound);
            // The date part 31/02/24 names February 31, which does not exist; the route is still
            // listed with its id, and its date column shows N/A.
            vm.Ticket.RouteSumId = "N1|TRK001|31/02/24|RL";
            using (TicketEditorForm form = Show(vm))
            {
                ListViewItem route = Find<ListView>(form, "routeList").Items[0];
                Assert.Equal(new[] { vm.Ticket.RouteSumId, "N/A" }, new[] { (string)route.Tag, route.SubItems[1].Text });
            }
            vm.Dispose();
        }

        [Fact]
        public void ASavedTicketWeighsOutLaterChargesByItsPriceAndCompletes()
        {
            // In weight 12340 kg, then the scale reads 10000 kg, so the net is 2340 kg.
            string number = SaveFirstWeight("12340 kg");
            SetScale("10000 kg");
            TicketEditorForm form = Show(m_vm.EditTicket(number, null, ScaleDirection.Inbound));
            TicketViewModel vm = form.ViewModel;
            // The saved in weight is locked: its modify button is disabled.
            Assert.False(Find<Button>(form, "btnModifyWeightIn").Enabled);
            // Selects the test's scale in the window so the out weight is read from it.
            Find<MultiScaleView>(form, "multiScaleView1").SelectScale(m_scale.Id);
            Click(form, "btnUpdateWeightOut");
            Assert.Equal(2340f, vm.Ticket.WeightNet.AmountInKg);
            // 2.34 t at 120 gives 280.8 before tax.
            Assert.True(WaitFor(() => vm.Ticket.TotalChargeExcTax == 2.34m * 120));
            Save(form, "btnComplete");
            Assert.Equal(TicketStatus.Completed, m_vm.LoadTicketDetails(number).Status);
            vm.Dispose();
        }

        /// <summary>
        /// Picks the booking in the window's booking list.
        /// </summary>
        void LinkBooking(TicketEditorForm form, string number)
        {
            // The bookings fill in after the dialog opens; the handler waits for the row whose
            // text is the number.
            Answer<BookingListForm>(f =>
            {
                var booking = Find<ListView>(f, "lstBookings").Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == number);
                if (booking == null) return false;
                booking.Selected = true;
                Find<Button>(f, "btnOk").PerformClick();
                return true;
            });
            Click(form, "btnShowBookingList");
        }

        TicketEditorForm WeighedTicket(MainViewModel main, string truck, string subLocation, float inKg, float outKg)
        {
            TicketEditorForm form = Show(main.AddTicket(truck, 0, null, ScaleDirection.Inbound));
            Choose<WasteType>(form, "cmbWasteType", w => w.Code == "MSW");
            Choose<Vendor>(form, "cmbSubLocation", v => v.Id == subLocation);
            Choose<ContainerType>(form, "cmbContainerType", c => c.Code == "TRUCK");
            // Each handler is queued before the click whose dialog it answers; an outKg of 0
            // leaves the out weight empty.
            Answer<ManualWeightInputForm>(f => { TypeWeight(f, inKg); return true; });
            Click(form, "btnModifyWeightIn");
            if (outKg == 0) return form;
            Answer<ManualWeightInputForm>(f => { TypeWeight(f, outKg); return true; });
            Click(form, "btnModifyWeightOut");
            return form;
        }

        [Fact]
        public void ATicketIsChargedItsOwnCustomersPriceNotAnotherCustomers()
        {
            TicketEditorForm form = WeighedTicket(m_vm, "TRK112", "400.001", 18500, 8800);
            // Net is 18500 minus 8800, 9700 kg, so 9.7 t at 150 gives 1455 before tax; the billing
            // details explain any other total.
            Assert.True(WaitFor(() => form.ViewModel.Ticket.TotalChargeExcTax == 9.7m * 150), form.ViewModel.Ticket.BillingDetails);
            form.ViewModel.Dispose();
        }

        [Fact]
        public void ACompletedTicketAtTheSiteChangesItsWasteInventory()
        {
            TicketEditorForm form = WeighedTicket(m_vm, "TRK112", "400.0", 12000, 10000);
            Save(form, "btnComplete");
            form.ViewModel.Dispose();
            m_vm.Session.StartUploadModifiedTickets();
            // Waits for the ticket on the server and no upload running, then downloads the latest
            // tickets so the inventory is read back.
            Assert.True(WaitFor(() => ServerTicket(form.ViewModel.Ticket.TicketNumber) != null && !m_vm.Session.UploadInProgress));
            Task refresh = m_vm.DownloadLatestTickets();
            Assert.True(WaitFor(() => refresh.IsCompleted));
            // The expected stock after the completed 2000 kg net ticket at site 400.0 is
            // downloaded back.
            Assert.Equal(8502m, Repository.SessionRepository.GetWasteInventory("MSW", "400.0").Single().Stock);
        }

        [Fact]
        public void AnOfflineSessionHasTheWasteTypesOfTheLocalPricesSoATicketIsSavedAndUploadsOnceTheServerIsBack()
        {
            // The fixture's session is logged off and the server folder is renamed away, so the
            // next login cannot reach it.
            m_site.LogOff(m_vm);
            m_site.MakeServerUnreachable();
            Thread.Sleep(10000); // a download is refused within 10 s of its last completion
            // Only the Prices download is waited for; the offline session's waste types come from
            // the local prices.
            MainViewModel offline = Task.Run(() => m_site.LoginAsync()).Result.SessionViewModel;
            TestSite.WaitForDownloads(offline.Session, "Prices");
            TicketEditorForm form = WeighedTicket(offline, "TRK112", "400.001", 18500, 0);
            Save(form);
            form.ViewModel.Dispose();
            // Moving the folder back makes the server reachable, and the upload then puts the
            // saved ticket there.
            Directory.Move(m_site.ServerFolder + "-down", m_site.ServerFolder);
            offline.Session.StartUploadModifiedTickets();
            Assert.True(WaitFor(() => ServerTicket(form.ViewModel.Ticket.TicketNumber) != null));
        }

        [Fact]
        public void WeightsAreTypedInAndTheTareIsTheStoredOneOrOneUpdatedFromTheScaleAndSavedToTheServer()
        {
            TicketEditorForm form = NewTicket("TRK001", "MSW");
            TicketViewModel vm = form.ViewModel;
            Choose<ContainerType>(form, "cmbContainerType", c => c.Code == "SKIP");
            // A typed in weight is recorded with ManualInput as its source.
            Answer<ManualWeightInputForm>(f => { TypeWeight(f, 15500); return true; });
            Click(form, "btnModifyWeightIn");
            Assert.Equal(15500f, vm.Ticket.WeightIn.AmountInKg);
            Assert.Equal(TicketWeightSource.ManualInput, vm.Ticket.WeightInSource);

            Answer<TareWeightForm>(f => { Find<Button>(f, "btnUseTare").PerformClick(); return true; });
            Click(form, "btnTareWeight");
            // The stored tare gives 9500 plus 1200 kg as the out weight.
            Assert.Equal(9500f + 1200f, vm.Ticket.WeightOut.AmountInKg);

            SetScale("11000 kg");
            // btnUpdateTare is clicked later, so this handler returns first and the truck tare
            // dialog it opens is answered on a tick of its own; that handler waits until Save is
            // enabled.
            Answer<TareWeightForm>(f => { Later(f, "btnUpdateTare"); return true; });
            Answer<UpdateTruckTareWeightForm>(f =>
            {
                if (!Find<Button>(f, "btnSave").Enabled) return false;
                Find<Button>(f, "btnSave").PerformClick();
                return true;
            });
            Click(form, "btnTareWeight");
            Assert.True(WaitFor(() => vm.Ticket.WeightOut.AmountInKg == 11000f));
            // With the scale at 11000 kg, the truck's tare becomes 9800, which is 11000 minus the
            // 1200 kg part of the stored sum.
            Assert.Equal(9800m, vm.Truck.TareWeightInKg);
            Assert.Contains("\"tare_wgt_1\": 9800", File.ReadAllText(Path.Combine(m_site.ServerFolder, "vehicle.vehicle.json")));
            vm.Dispose();
            form.Dispose();
        }

        [Fact]
        public void ASubTicketIsAddedAndEditedInItsOwnWindowAndTheParentTotalFollows()
        {
            SetScale("12340 kg");
            TicketEditorForm form = NewTicket("TRK001", "MSW");
            TicketViewModel vm = form.ViewModel;
            Find<TextBox>(form, "txtPONum").Text = "PO-1";
            Assert.True(WaitFor(() => vm.Ticket.TotalChargeExcTax > 0));
            // The parent's own charge, taken before any sub-ticket exists.
            decimal own = vm.Ticket.TotalChargeIncTax;

            // Each step clicks later, so that the dialog it opens is answered by a tick of its own.
            Func<float, Func<TicketEditorForm, bool>> subTicket = weightOut =>
            {
                // Each sub window keeps its own step. Step 0 sets the window up and types 3000 kg
                // in, step 1 types the out weight, and from step 2 on the handler waits for that
                // weight and an enabled Save.
                int step = 0;
                return sub =>
                {
                    // While a weight dialog is open the sub window waits for that dialog's handler
                    // to finish first.
                    if (Application.OpenForms.OfType<ManualWeightInputForm>().Any()) return false;
                    Ticket t = sub.ViewModel.Ticket;
                    if (step == 0)
                    {
                        // A saved sub-ticket's weights change through a correction.
                        if (Find<Button>(sub, "btnCorrection").Enabled) Find<Button>(sub, "btnCorrection").PerformClick();
                        else
                        {
                            // GW's alert opens within this tick: a timer of its own answers it.
                            var alert = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
                            // Answers each waste type alert with OK and then stops this extra
                            // timer.
                            alert.Tick += (s, e) => { foreach (var f in Application.OpenForms.OfType<WasteTypeAlertForm>().ToList()) { f.DialogResult = DialogResult.OK; alert.Dispose(); } };
                            Choose<WasteType>(sub, "cmbWasteType", w => w.Code == "GW");
                            Choose<Vendor>(sub, "cmbSubLocation", v => v.Id.StartsWith("400."));
                        }
                        Answer<ManualWeightInputForm>(f => { TypeWeight(f, 3000); return true; });
                        Later(sub, "btnModifyWeightIn");
                    }
                    else if (step == 1)
                    {
                        Answer<ManualWeightInputForm>(f => { TypeWeight(f, weightOut); return true; });
                        Later(sub, "btnModifyWeightOut");
                    }
                    else if (t.WeightOut.AmountInKg == weightOut && Find<Button>(sub, "btnSave").Enabled)
                    {
                        Later(sub, "btnSave");
                        return true;
                    }
                    step = Math.Min(step + 1, 2);
                    return false;
                };
            };
            // First sub-ticket: 3000 kg in and 1000 out, 2000 kg net.
            Answer(subTicket(1000));
            Click(form, "btnAddSubTicket");
            Assert.Single(vm.Ticket.SubTickets);
            Assert.True(vm.Ticket.SubTickets[0].IsSubTicket);
            Assert.True(WaitFor(() => vm.Ticket.SubTicketsTotalChargeExcTax > 0 && vm.Ticket.GrandTotalChargeIncTax > own), vm.Ticket.BillingDetails);
            decimal twoTonnes = vm.Ticket.SubTicketsTotalChargeExcTax;

            Find<ListBox>(form, "lstSubTickets").SelectedIndex = 0;
            Answer(subTicket(2000));
            Click(form, "btnEditSubTicket");
            // Editing the out weight to 2000 kg leaves 1000 kg net, so the sub-ticket total falls
            // below the 2000 kg charge.
            Assert.Equal(1000f, vm.Ticket.SubTickets[0].WeightNet.AmountInKg);
            Assert.True(WaitFor(() => vm.Ticket.SubTicketsTotalChargeExcTax > 0 && vm.Ticket.SubTicketsTotalChargeExcTax < twoTonnes));
            Save(form);
            Assert.Equal(TicketStatus.Open, vm.Ticket.SubTickets[0].Status);
            Assert.Equal(vm.Ticket.TicketNumber, vm.Ticket.SubTickets[0].MasterTicketNumber);
            // Saving the parent gives the sub-ticket a lasting number and links it to the parent.
            Assert.False(Session.IsTemporaryTicketNumber(vm.Ticket.SubTickets[0]));
            vm.Dispose();
            form.Dispose();
        }

        [Fact]
        public void AMissingWasteTypeIsRefusedAndAnOverweightTruckGetsTheWarningWithItsDriver()
        {
            // TRK112's customer has no price of its own that would give the ticket a waste type.
            SetScale("30000 kg");
            TicketEditorForm form = NewTicket("TRK112", null);
            TicketViewModel vm = form.ViewModel;
            Assert.False(Find<Button>(form, "btnSave").Enabled);
            Assert.Contains("Waste Type cannot be empty.", Find<Label>(form, "labValidation").Text);

            Choose<WasteType>(form, "cmbWasteType", w => w.Code == "MSW");
            // 30000 kg for TRK112 brings up the overweight warning, found in OpenForms after the
            // click.
            Click(form, "btnUpdateWeightIn");
            OverweightWarningForm warning = null;
            Assert.True(WaitFor(() => (warning = Application.OpenForms.OfType<OverweightWarningForm>().FirstOrDefault()) != null));
            Assert.Equal(OverweightType.Truck, warning.Offence.OverweightType);
            // The first handler types a first name and searches, then queues a second for the same
            // dialog that waits for results and confirms.
            Answer<DriverSearchForm>(f =>
            {
                Find<TextBox>(f, "txtFirstName").Text = "Jane";
                Find<Button>(f, "btnSearch").PerformClick();
                Answer<DriverSearchForm>(g =>
                {
                    if (Find<ListView>(g, "lstDrivers").Items.Count == 0) return false;
                    Find<Button>(g, "btnOk").PerformClick();
                    return true;
                });
                return true;
            });
            Click(warning, "btnEditDriver");
            Assert.Equal(101, warning.Offence.DriverId);
            Click(warning, "btnSave");
            Assert.Equal(101, vm.Ticket.ExtDriverId);
            vm.Dispose();
            form.Dispose();
        }

        [Fact]
        public void ACorrectionOfASavedTicketWarnsThenSavesANewVersionThatUploads()
        {
            string number = SaveFirstWeight("12340 kg");
            m_vm.Session.StartUploadModifiedTickets();
            Assert.True(WaitFor(() => ServerTicket(number) != null));
            // The row version after the upload, to compare with the one the correction saves.
            int version = m_vm.LoadTicketDetails(number).RowVersion;

            TicketEditorForm form = Show(m_vm.EditTicket(number, null, ScaleDirection.Inbound));
            TicketViewModel vm = form.ViewModel;
            Assert.False(Find<ComboBox>(form, "cmbWasteType").Enabled);
            Click(form, "btnCorrection");
            // The correction asks for confirmation, answered Yes, and unlocks the waste type box.
            Assert.Contains("Correction: Out Weight (Tare Weight) will be discarded.\nMake a correction?", m_messages);
            Assert.True(Find<ComboBox>(form, "cmbWasteType").Enabled);
            Answer<ManualWeightInputForm>(f => { TypeWeight(f, 12500); return true; });
            Click(form, "btnModifyWeightIn");
            Save(form);
            vm.Dispose();
            Ticket saved = m_vm.LoadTicketDetails(number);
            Assert.Equal(12500f, saved.WeightIn.AmountInKg);
            Assert.True(saved.RowVersion > version);
            m_vm.Session.StartUploadModifiedTickets();
            // The new in weight reaches the server written either in kg or in tonnes.
            Assert.True(WaitFor(() => File.ReadAllText(Path.Combine(m_site.ServerFolder, "landfill.booking.json")).Contains("12500") || File.ReadAllText(Path.Combine(m_site.ServerFolder, "landfill.booking.json")).Contains("12.5")));
        }

        [Fact]
        public void AWasteTypeWithQuestionsAsksThemAndUnansweredOnesKeepTheTicketFromBeingSaved()
        {
            SetScale("12340 kg");
            // The alert shown for ASB is cancelled, leaving its questions unanswered.
            Answer<WasteTypeAlertForm>(f => { f.DialogResult = DialogResult.Cancel; return true; });
            TicketEditorForm form = NewTicket("TRK001", "ASB");
            TicketViewModel vm = form.ViewModel;
            Assert.Contains("Waste Type questions not yet answered.", Find<Label>(form, "labValidation").Text);
            Assert.False(Find<Button>(form, "btnSave").Enabled);

            Answer<WasteTypeAlertForm>(f =>
            {
                // Answers every question box in the alert's panel with Y and presses the form's
                // only button.
                foreach (ComboBox answer in f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<ComboBox>())
                    answer.SelectedValue = "Y";
                f.Controls.OfType<Button>().Single().PerformClick();
                return true;
            });
            Choose<WasteType>(form, "cmbWasteType", w => w.Code == "ASB");
            // Answers are stored as id,answer pairs joined by '|'.
            Assert.Equal("Q1,Y|Q2,Y", vm.Ticket.WasteTypeQuestionsAnswers);
            Assert.DoesNotContain("questions", Find<Label>(form, "labValidation").Text);
            vm.Dispose();
            form.Dispose();
        }

        [Fact]
        public void AWasteTypeWithSpecialInstructionsAndNoQuestionsShowsThem()
        {
            string shown = null;
            // The panel's first control holds the instructions text.
            Answer<WasteTypeAlertForm>(f => { shown = f.Controls.OfType<FlowLayoutPanel>().Single().Controls[0].Text; f.DialogResult = DialogResult.OK; return true; });
            TicketEditorForm form = NewTicket("TRK001", null);
            Choose<WasteType>(form, "cmbWasteType", w => w.Code == "GW");
            Assert.Equal("Tip on the green waste pad", shown);
            form.ViewModel.Dispose();
            form.Dispose();
        }

        [Fact]
        public void AWasteTypeThatRequiresAWasteIdTakesItInItsBox()
        {
            Answer<WasteTypeAlertForm>(f => { f.DialogResult = DialogResult.Cancel; return true; });
            TicketEditorForm form = NewTicket("TRK001", "ASB");
            TextBox wasteId = Find<TextBox>(form, "txtWasteId");
            // While empty, the waste ID box is shown in pink.
            Assert.True(wasteId.Visible && wasteId.BackColor == System.Drawing.Color.Pink);
            Assert.Contains("Waste ID is required.", Find<Label>(form, "labValidation").Text);
            wasteId.Text = "WID-7";
            Assert.Equal("WID-7", form.ViewModel.Ticket.WasteId);
            Assert.DoesNotContain("Waste ID", Find<Label>(form, "labValidation").Text);
            form.ViewModel.Dispose();
            form.Dispose();
        }

        [Fact]
        public void EveryMessageOfTheViewModelCanBeReadInTheMessageArea()
        {
            TicketEditorForm form = NewTicket("TRK112", null);
            Label messages = Find<Label>(form, "labValidation");
            // A ticket with no waste type shows at least five lines; their wrapped height,
            // measured 8 px narrower than the label, must fit within the label's height less 8 px.
            Assert.True(messages.Text.Split('\n').Length >= 5, messages.Text);
            var text = TextRenderer.MeasureText(messages.Text, messages.Font, new System.Drawing.Size(messages.ClientSize.Width - 8, 0), TextFormatFlags.WordBreak);
            Assert.True(text.Height <= messages.ClientSize.Height - 8, text + " in " + messages.ClientSize);
            form.ViewModel.Dispose();
            form.Dispose();
        }

        [Fact]
        public void TheCustomerSearchShowsItsPricesAndControlsAndForgetsThePricesOfTheLastCustomer()
        {
            TicketEditorForm form = NewTicket("TRK001", null);
            // A control is in sight when its parent's client area holds it and the form's client
            // area holds the parent.
            Func<Control, bool> inSight = c => c.Parent.ClientRectangle.Contains(c.Bounds) && c.FindForm().ClientRectangle.Contains(c.Parent.Bounds);
            string shown = null, afterNoResult = null;
            Answer<CustomerSearchForm>(f =>
            {
                var prices = Find<ListBox>(f, "lstPrices");
                if (prices.Items.Count == 0) return false;
                // Appends the in-sight results for the check box and the search button, which the
                // asserts expect as "TrueTrue".
                shown = prices.GetItemText(prices.Items[0]) + inSight(Find<CheckBox>(f, "chkOnServer")) + inSight(Find<Button>(f, "btnSearch"));
                Find<TextBox>(f, "txtNumber").Text = "999999";
                Find<Button>(f, "btnSearch").PerformClick();
                // After a search for a number with no customer, the second handler checks that the
                // price list emptied and OK is disabled, then cancels.
                Answer<CustomerSearchForm>(g =>
                {
                    if (Find<Label>(g, "labStatus").Text != "0 customer(s) found.") return false;
                    afterNoResult = prices.Items.Count + " " + Find<Button>(g, "btnOk").Enabled;
                    g.DialogResult = DialogResult.Cancel;
                    return true;
                });
                return true;
            });
            Click(form, "btnEditCustomer");
            Assert.StartsWith("MSW-ACME", shown);
            Assert.EndsWith("TrueTrue", shown);
            Assert.Equal("0 False", afterNoResult);
            form.ViewModel.Dispose();
            form.Dispose();
        }

        [Fact]
        public void TheWasteAndContainerBoxesShowWhatTheCustomerAndTheBookingSet()
        {
            TicketEditorForm form = NewTicket("TRK001", null);
            ComboBox waste = Find<ComboBox>(form, "cmbWasteType"), container = Find<ComboBox>(form, "cmbContainerType");
            // The customer's price sets MSW on the ticket, and the box follows.
            Assert.True(WaitFor(() => form.ViewModel.Ticket.WasteType == "MSW"));
            Assert.True(WaitFor(() => (waste.SelectedItem as WasteType)?.Code == "MSW"));
            LinkBooking(form, "5001.1");
            Assert.True(WaitFor(() => form.ViewModel.Ticket.ContainerType == "SKIP" && form.ViewModel.Ticket.PONumber == "PO-1001"));
            Assert.Equal(new[] { "MSW", "SKIP" }, new[] { (waste.SelectedItem as WasteType)?.Code, (container.SelectedItem as ContainerType)?.Code });
            form.ViewModel.Dispose();
            form.Dispose();
        }

        [Fact]
        public void NewAndEditInTheMainWindowOpenTheTicketWindow()
        {
            // The real main window with its login panel; textBox1 and textBox2 take the user and
            // password.
            var main = new MainForm();
            main.Show();
            Application.DoEvents();
            LoginForm login = main.Controls.OfType<LoginForm>().Single();
            Find<TextBox>(main, "textBox1").Text = TestSite.User;
            Find<TextBox>(main, "textBox2").Text = TestSite.Password;
            Click(main, "btnLogin");
            DataGridView grid = Find<DataGridView>(main, "gridTickets");
            // Login is complete once the panel has a view model and the ticket grid is visible
            // with one row.
            Assert.True(WaitFor(() => login.MainViewModel != null && grid.Visible && grid.Rows.Count == 1));

            Find<TextBox>(main, "txtSearch").Text = "TRK002";
            TicketViewModel opened = null;
            // A TicketEditorForm opened from the main window is modal, so the queued handler
            // catches it, records its view model and cancels.
            Answer<TicketEditorForm>(f => { opened = f.ViewModel; Find<Button>(f, "btnCancel").PerformClick(); return true; });
            Click(main, "btnNew");
            Assert.Equal("TRK002", opened.Ticket.TruckNumber);
            Assert.Equal(TicketStatus.New, opened.Ticket.Status);

            Answer<TicketEditorForm>(f => { opened = f.ViewModel; Find<Button>(f, "btnCancel").PerformClick(); return true; });
            // Double-clicking row 0 is simulated through the protected OnCellDoubleClick.
            typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
            Assert.Equal("4000000000005", opened.Ticket.TicketNumber);
            main.Close();
            // Waits for the main window's session downloads to end before Dispose.
            TestSite.WaitForDownloads(login.MainViewModel.Session);
        }
    }
}
