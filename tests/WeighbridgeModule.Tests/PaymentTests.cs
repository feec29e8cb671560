/*
 * Tests PaymentForm and the ticket window's Pay button. xUnit makes a new instance for each test,
 * so each test gets its own TestSite, an empty Settings installed in Device.Instance, and
 * PcEftposClientServer and SmartPayCloudServer on free loopback ports. CompletedTicket logs in,
 * builds, weighs and completes a ticket, waits until the server holds it completed, and returns a
 * fresh TicketViewModel for it. Pay drives the dialog's controls and reports the result.
 * UploadedTicket keeps starting upload passes until the server's booking file shows the expected
 * values. Tests that use terminals call ConnectTerminals before CompletedTicket, and Dispose
 * disconnects Device before stopping the servers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Periphery.Scale;
using Newtonsoft.Json.Linq;
using PcEftposClient;
using SmartPayCloud;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.PaymentTerminal;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Model;
using WeighbridgeModule.TicketEditorViews;
using WeighbridgeModule.ViewModel;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// The payment dialog over a TicketViewModel of a completed ticket (a cash sale of general waste weighed and
    /// saved against the server stand-in's seed data), with the terminals Device connects from the settings: the
    /// PC-EFTPOS and SmartPay stand-ins.
    /// </summary>
    public class PaymentTests : IDisposable
    {
        private readonly TestSite m_site = new TestSite();
        /// <summary>
        /// Empty at the start of each test; the helpers add terminals to PosTerminals.
        /// </summary>
        private readonly Settings m_settings = new Settings();
        private readonly PcEftposClientServer m_eftpos = new PcEftposClientServer();
        private readonly SmartPayCloudServer m_smartPay = new SmartPayCloudServer();
        /// <summary>
        /// Set by CompletedTicket; UploadedTicket and the refund test use its session.
        /// </summary>
        private MainViewModel m_main;

        public PaymentTests()
        {
            // Port 0 lets each server take a free port, which the helpers read back through Port.
            m_eftpos.Start(0);
            m_smartPay.Start(0);
            // From here on, Device reads its terminals from this test's settings.
            Device.Instance.Settings = m_settings;
            TestSite.TakeWindowsFormsContext();
            TestSite.ForgetUiThread();
        }

        public void Dispose()
        {
            // Device is disconnected before the servers it talks to are stopped.
            Device.Instance.DisconnectAll();
            m_eftpos.Dispose();
            m_smartPay.Dispose();
            m_site.Dispose();
            TestSite.ForgetUiThread();
        }

        private SmartPayPosSettings AddSmartPay()
        {
            // The URL is built from the SmartPay server's actual port.
            var smartPay = new SmartPayPosSettings { Name = "SmartPay", Url = "http://127.0.0.1:" + m_smartPay.Port + "/" };
            // The register name is the text the terminal list shows for this terminal; the tests
            // select it as "Weighbridge 1".
            smartPay.Register.Name = "Weighbridge 1";
            smartPay.Register.BusinessName = "Northside Landfill";
            m_settings.PosTerminals.Add(smartPay);
            return smartPay;
        }

        private void ConnectTerminals()
        {
            // The terminal named EFTPOS is inserted first, ahead of any terminal a test added
            // beforehand, and SmartPay is appended after it.
            m_settings.PosTerminals.Insert(0, new PcEftPOSSettings { Name = "EFTPOS", IpAddress = "127.0.0.1", Port = m_eftpos.Port });
            var smartPay = AddSmartPay();
            // Pairing runs on the thread pool and is awaited with Result, so it does not depend on
            // this thread's message loop. A non-null Error fails the test.
            Assert.Null(Task.Run(() => Model.PaymentTerminal.SmartPay.SmartPayTerminal.Create(smartPay).PairAsync(m_smartPay.PairingCode)).Result.Error);
            // Connecting happens only after both terminals and the pairing are in place.
            Device.Instance.ConnectAll();
        }

        private TicketViewModel CompletedTicket()
        {
            // Login also runs on the thread pool and is awaited with Result.
            m_main = Task.Run(() => m_site.LoginAsync()).Result.SessionViewModel;
            TestSite.WaitForDownloads(m_main.Session);
            // The ticket needs the priced MSW waste type and truck TRK001 from the downloads, so
            // both are awaited.
            Assert.True(WaitFor(() => m_main.Session.WasteTypesWithPrice.Any(w => w.Code == "MSW") && Repository.TruckRepository.GetTrucks("TRK001").Count > 0));
            TicketViewModel vm = m_main.AddTicket("TRK001", 0, null, ScaleDirection.Inbound);
            vm.SetCustomer("0", m_main.Session.Customers.FindCustomer("0", false));
            vm.UpdateWasteType(m_main.Session.WasteTypesWithPrice.First(w => w.Code == "MSW" && w.ServiceFunction == TicketServiceFunction.In));
            vm.UpdateContainerType("SKIP");
            vm.UpdateSubLocation("400.001");
            // Manual weights of 20000 kg in and 9500 kg out give the ticket a charge; the first
            // payment test asserts that the amount due is above zero.
            vm.UseManualWeightIn(new WeightData(20000m, UnitOfMessure.Kg));
            vm.UseManualWeightOut(new WeightData(9500m, UnitOfMessure.Kg));
            // The charge is recalculated on the thread pool and waited for before the ticket is
            // completed.
            Task.Run(() => vm.RecalculateTotalChargeAsync()).Wait();
            // Completed as the ticket window's SaveAsCompleted completes a new ticket.
            m_main.Session.AddTicketAndComplete(vm.Ticket);
            // The ticket must be on the server with ticket_status "C", and no upload pass may
            // still be running, before it is reopened.
            Assert.NotNull(UploadedTicket(vm.Ticket.TicketNumber, t => (string)t["ticket_status"] == "C"));
            Assert.True(WaitFor(() => !m_main.Session.UploadInProgress));
            // EditTicket returns a new view model of the saved ticket, and the dialog works on
            // that.
            return m_main.EditTicket(vm.Ticket.TicketNumber, null, ScaleDirection.Inbound);
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Exactly one control of that name must exist in the tree, and the cast throws if it
            // is not a T.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static PaymentForm Open(TicketViewModel vm)
        {
            // The dialog is shown modelessly, so the test can set its controls and click while it
            // stays open.
            var form = new PaymentForm(vm);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Chooses the terminal, sets the amounts given (null leaves one as the dialog filled it) and clicks Pay;
        /// returns the result text once the dialog has closed or shown the terminal's answer.
        /// </summary>
        private static string Pay(PaymentForm form, string terminal, decimal? card = null, decimal? cash = null, decimal? voucher = null, bool percent = false)
        {
            var terminals = Find<ComboBox>(form, "cmbTerminal");
            // Items are compared by their shown text. An unknown name gives IndexOf −1, which
            // clears the selection, while a null terminal leaves the dialog's own choice.
            if (terminal != null) terminals.SelectedIndex = terminals.Items.Cast<object>().Select(terminals.GetItemText).ToList().IndexOf(terminal);
            // The percent box is always set, so leaving percent false unchecks it.
            Find<CheckBox>(form, "chkVoucherPercent").Checked = percent;
            // Only the amounts given are set, in the order voucher, cash, card.
            if (voucher.HasValue) Find<NumericUpDown>(form, "numVoucher").Value = voucher.Value;
            if (cash.HasValue) Find<NumericUpDown>(form, "numCash").Value = cash.Value;
            if (card.HasValue) Find<NumericUpDown>(form, "numCard").Value = card.Value;
            var result = Find<Label>(form, "labResult");
            var pay = Find<Button>(form, "btnPay");
            pay.PerformClick();
            // A successful payment closes and disposes the dialog; a failed one enables Pay again
            // and shows the answer. Either ends the wait, and a null return means the dialog
            // closed.
            Assert.True(WaitFor(() => form.IsDisposed || pay.Enabled));
            return form.IsDisposed ? null : result.Text;
        }

        /// <summary>
        /// Starts upload passes, as the session's timer does, until the server holds the ticket as condition wants it.
        /// </summary>
        private JToken UploadedTicket(string number, Func<JToken, bool> condition)
        {
            // Stays null if no matching ticket appears within 30 seconds; callers assert that it
            // is not null.
            JToken found = null;
            DateTime nextPass = DateTime.MinValue;
            Func<JArray> tickets = () =>
            {
                try { return JArray.Parse(File.ReadAllText(Path.Combine(m_site.ServerFolder, "landfill.booking.json"))); }
                catch (Exception) { return new JArray(); } // being written
            };
            WaitFor(() =>
            {
                // A new pass starts at most every 5 seconds, and only when none is running.
                if (DateTime.Now > nextPass && !m_main.Session.UploadInProgress)
                {
                    m_main.Session.StartUploadModifiedTickets();
                    nextPass = DateTime.Now.AddSeconds(5);
                }
                // WaitFor asks once more after the last try, maybe while a pass writes the file: a find is kept.
                return (found = found ?? tickets().FirstOrDefault(t => (string)t["ticket_number"] == number && condition(t))) != null;
            }, 30);
            return found;
        }

        [Fact]
        public void CashAndAPercentVoucherPayTheTicketWhichUploadsPaid()
        {
            TicketViewModel vm = CompletedTicket();
            decimal due = vm.Ticket.GrandTotalChargeIncTax;
            Assert.True(due > 0 && vm.Ticket.Status == TicketStatus.Completed, due.ToString());
            using (var form = Open(vm))
            {
                // The expected voucher is 10% of TotalChargeIncTax, not of the grand total,
                // rounded to cents; for example, 200.00 gives 20.00.
                decimal voucher = Math.Round(vm.Ticket.TotalChargeIncTax * 0.1m, 2);
                // One unit more cash than needed is refused. The message shows voucher, cash and
                // card adding to due + 1 against the amount due, both in currency format, and the
                // dialog stays open.
                Assert.Equal("The voucher, cash and card (" + (due + 1).ToString("C") + ") must add up to the amount due (" + due.ToString("C") + ").",
                    Pay(form, null, card: 0, cash: due - voucher + 1, voucher: 10, percent: true));
                // With cash of exactly the amount due minus the voucher, the parts add up, so the
                // dialog closes (null) with OK.
                Assert.Null(Pay(form, null, card: 0, cash: due - voucher, voucher: 10, percent: true));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.True(vm.Ticket.Paid);
                // Worked: with 220.00 due and a 20.00 voucher, PaymentAmount 220.00 splits into
                // 20.00 voucher, 200.00 cash and 0 card.
                Assert.Equal(new[] { due, voucher, due - voucher, 0m }, new[] { vm.Ticket.PaymentAmount, vm.Ticket.VoucherPayment, vm.Ticket.CashPayment, vm.Ticket.CardPayment });
                // With no terminal transaction, the ticket number itself is stored as the
                // transaction ID.
                Assert.Equal(vm.Ticket.TicketNumber, vm.Ticket.TransactionIDs);
                // The upload must carry the voucher amount in the server's VoucherPayment field.
                Assert.NotNull(UploadedTicket(vm.Ticket.TicketNumber, t => (decimal)t["VoucherPayment"] == voucher));
            }
        }

        [Fact]
        public void PayInTheTicketWindowOpensThePaymentDialogForItsTicket()
        {
            TicketViewModel vm = CompletedTicket();
            using (var window = new TicketEditorForm { ViewModel = vm })
            {
                window.Show();
                Button pay = Find<Button>(window, "btnPay");
                // On failure, the message lists the validation errors that kept Pay hidden or
                // disabled.
                Assert.True(WaitFor(() => pay.Visible && pay.Enabled), vm.ValidationResultForCompleting?.GetAllErrorMessages());
                PaymentForm opened = null;
                // PerformClick opens the payment dialog modally and returns only after it closes.
                // This timer ticks inside that modal loop, finds the dialog and closes it.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    opened = Application.OpenForms.OfType<PaymentForm>().FirstOrDefault();
                    if (opened != null) { timer.Stop(); opened.Close(); }
                };
                timer.Start();
                pay.PerformClick();
                timer.Dispose();
                Assert.NotNull(opened);
                // Closing the dialog without paying leaves the ticket window without an OK result.
                Assert.NotEqual(DialogResult.OK, window.DialogResult);
            }
        }

        [Fact]
        public void AVoucherAmountCashAndCardOnPcEftposSaveTheTerminalsTransactionIdAndReceipt()
        {
            ConnectTerminals();
            TicketViewModel vm = CompletedTicket();
            decimal due = vm.Ticket.GrandTotalChargeIncTax;
            using (var form = Open(vm))
            {
                // Payment waits until the dialog reports the EFTPOS terminal ready.
                Assert.True(WaitFor(() => Find<Label>(form, "labTerminalStatus").Text == "The terminal is ready to process transactions."));
                // Card is left as the dialog fills it: the amount due minus the 50 voucher and the
                // 100 cash.
                Assert.Null(Pay(form, "EFTPOS", voucher: 50, cash: 100));
                Assert.Equal(new[] { due, 50m, 100m, due - 150 }, new[] { vm.Ticket.PaymentAmount, vm.Ticket.VoucherPayment, vm.Ticket.CashPayment, vm.Ticket.CardPayment });
                // "1" is the transaction ID from PcEftposClientServer. The receipts hold the
                // purchase of the card part to two decimals, plus the approval line.
                Assert.Equal("1", vm.Ticket.TransactionIDs);
                Assert.Contains("PURCHASE " + (due - 150).ToString("0.00"), vm.Ticket.Receipts);
                Assert.Contains("00 APPROVED", vm.Ticket.Receipts);
            }
        }

        [Fact]
        public void TheCashBesideACardPartOnSmartPayIsNotChargedToTheCard()
        {
            ConnectTerminals();
            TicketViewModel vm = CompletedTicket();
            string request = null;
            // request keeps the last request text the SmartPay server received.
            m_smartPay.Request += r => request = r;
            using (var form = Open(vm))
                Assert.Null(Pay(form, "Weighbridge 1", voucher: 10, percent: true, cash: 100));
            // The purchase sent asks the card for CardPayment only, with cash 0.00, so the cash
            // part is not charged to the card.
            Assert.Contains(" Card.Purchase total " + vm.Ticket.CardPayment.ToString("0.00") + " cash 0.00: OK-ACCEPTED", request);
        }

        [Fact]
        public void ACardPaymentOnSmartPayIsRefundedAndThePaymentTotalFollows()
        {
            ConnectTerminals();
            TicketViewModel vm = CompletedTicket();
            decimal due = vm.Ticket.GrandTotalChargeIncTax;
            using (var form = Open(vm))
                Assert.Null(Pay(form, "Weighbridge 1"));
            Assert.Equal(new[] { due, due }, new[] { vm.Ticket.PaymentAmount, vm.Ticket.CardPayment });
            // SmartPay transaction IDs come back in sequence, SP000001 and then SP000002.
            Assert.Equal("SP000001", vm.Ticket.TransactionIDs);
            Assert.Contains("SMARTPAY STAND-IN", vm.Ticket.Receipts);

            // The paid ticket is reopened, and the dialog then offers a refund instead of a
            // payment.
            vm = m_main.EditTicket(vm.Ticket.TicketNumber, null, ScaleDirection.Inbound);
            using (var form = Open(vm))
            {
                Assert.Equal("Refund", Find<Button>(form, "btnPay").Text);
                // For a refund, only the terminal that took the payment is listed.
                Assert.Equal(new[] { "Weighbridge 1" }, Find<ComboBox>(form, "cmbTerminal").Items.Cast<object>().Select(Find<ComboBox>(form, "cmbTerminal").GetItemText));
                // Refunding 100 lowers PaymentAmount by 100 and appends the new ID after a comma;
                // the new total is uploaded in the payment field.
                Find<NumericUpDown>(form, "numRefund").Value = 100;
                Find<Button>(form, "btnPay").PerformClick();
                Assert.True(WaitFor(() => form.IsDisposed));
            }
            Assert.Equal(due - 100, vm.Ticket.PaymentAmount);
            Assert.Equal("SP000001,SP000002", vm.Ticket.TransactionIDs);
            Assert.NotNull(UploadedTicket(vm.Ticket.TicketNumber, t => (decimal)t["payment"] == due - 100));
        }

        [Fact]
        public void ADeclinedCardAndAnUnreachableTerminalLeaveTheTicketUnpaidWithTheTerminalsMessage()
        {
            // Binding to port 0 and then stopping at once gives a loopback port with nothing
            // listening on it.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // Added before ConnectTerminals, so the list reads EFTPOS, Unplugged, then SmartPay.
            m_settings.PosTerminals.Add(new PcEftPOSSettings { Name = "Unplugged", IpAddress = "127.0.0.1", Port = closedPort });
            ConnectTerminals();
            TicketViewModel vm = CompletedTicket();
            decimal due = vm.Ticket.GrandTotalChargeIncTax;
            using (var form = Open(vm))
            {
                // PcEftposClientServer answers a card amount of 100.51 with 05: DECLINED, which
                // the dialog shows after "Function was failed.".
                Assert.Equal("Function was failed. 05: DECLINED", Pay(form, "EFTPOS", card: 100.51m, cash: due - 100.51m));
                // The unreachable terminal fails with "Not connected" and its status turns
                // OFFLINE; neither failure closes the dialog.
                Assert.Equal("Function was failed. Not connected", Pay(form, "Unplugged", card: due, cash: 0));
                Assert.True(WaitFor(() => Find<Label>(form, "labTerminalStatus").Text == "The terminal is OFFLINE."));
                Assert.False(form.IsDisposed);
            }
            // Neither failed attempt sets Paid or stores a transaction ID.
            Assert.False(vm.Ticket.Paid);
            Assert.Equal(string.Empty, vm.Ticket.TransactionIDs);
        }
    }
}
