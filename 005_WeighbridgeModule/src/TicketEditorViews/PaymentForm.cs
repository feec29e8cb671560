/*
 * Runs in one of two modes, fixed in the constructor by the ticket's Paid flag. The mode picks the
 * rows, the terminal list and whether the main button starts PayAsync or RefundAsync. In payment
 * mode, changing the voucher, percent flag or cash refills the card box through FillCardPart.
 * PayAsync then requires the three parts to add up to the rounded amount due before any terminal
 * is called. Each terminal call is bracketed by SetBusy, whose disabled Cancel button is also what
 * OnFormClosing reads to hold the window open, and terminal status is fetched asynchronously on
 * each selection with stale answers dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Utils;
using WeighbridgeModule.Model;
using WeighbridgeModule.Model.PaymentTerminal;
using WeighbridgeModule.Model.PaymentTerminal.SmartPay;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    /// <summary>
    /// Takes the payment of the ticket the view model holds: a voucher (amount or percent), cash and a card part,
    /// which runs on a terminal of Device.Instance.PosTerminals; or, for a paid ticket, refunds a card payment on
    /// a terminal that can refund (SmartPay). Only a successful transaction is saved (PayAndSave / RefundAndSave),
    /// with the terminal's transaction id and receipt; otherwise the terminal's message is shown and nothing is
    /// saved. Closes with DialogResult.OK once saved.
    /// </summary>
    internal class PaymentForm : Form
    {
        private static readonly string LogSource = "PaymentForm";

        private readonly TicketViewModel _vm;
        /// <summary>
        /// Fixed at construction from ticket.Paid; decides the rows built, whether terminals are
        /// narrowed to SmartPayTerminal and which handler the main button runs.
        /// </summary>
        private readonly bool _refund;
        /// <summary>
        /// Grand total including tax passed through RoundMoney with two places; PayAsync compares
        /// the sum of voucher, cash and card, rounded the same way, to it with exact equality.
        /// </summary>
        private readonly decimal _due;
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10), AutoScroll = true };
        private readonly NumericUpDown numVoucher = NewAmount("numVoucher");
        private readonly CheckBox chkVoucherPercent = new CheckBox { Name = "chkVoucherPercent", Text = "Voucher in %", AutoSize = true };
        private readonly NumericUpDown numCash = NewAmount("numCash");
        private readonly NumericUpDown numCard = NewAmount("numCard");
        private readonly NumericUpDown numRefund = NewAmount("numRefund");
        private readonly ComboBox cmbTerminal = new ComboBox { Name = "cmbTerminal", DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, DisplayMember = "Name" };
        private readonly Label labTerminalStatus = new Label { Name = "labTerminalStatus", AutoSize = true, MaximumSize = new Size(300, 0) };
        private readonly Label labResult = new Label { Name = "labResult", AutoSize = true, MaximumSize = new Size(440, 0), ForeColor = Color.DarkRed };
        private readonly Button btnPay = new Button { Name = "btnPay", AutoSize = true };
        /// <summary>
        /// Its Enabled flag doubles as the busy state: SetBusy clears it during a terminal call and
        /// OnFormClosing refuses to close while it is cleared.
        /// </summary>
        private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

        /// <summary>
        /// List entry pairing a terminal with the name read once from GetName when the list is
        /// filled; cmbTerminal shows Name through its DisplayMember.
        /// </summary>
        private class TerminalItem
        {
            public IPaymentTerminal Terminal { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// A paid ticket opens the refund; any other ticket the payment of its grand total including tax.
        /// </summary>
        public PaymentForm(TicketViewModel vm)
        {
            _vm = vm;
            Ticket ticket = vm.Ticket;
            _refund = ticket.Paid;
            _due = BillingInfo.RoundMoney(ticket.GrandTotalChargeIncTax, 2);

            Text = (_refund ? "Refund ticket " : "Pay ticket ") + ticket.TicketNumber;
            Size = new Size(500, 420);
            StartPosition = FormStartPosition.CenterParent;
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            IEnumerable<IPaymentTerminal> terminals = Device.Instance.PosTerminals;
            if (_refund)
            {
                AddRow("Paid", new Label { Name = "labPaid", AutoSize = true, Text = string.Format("{0:C} (card {1:C})", ticket.PaymentAmount, ticket.CardPayment) });
                // Math.Max keeps the maximum at or above the box's default minimum of 0.
                numRefund.Maximum = Math.Max(0, ticket.PaymentAmount);
                // NumericUpDown throws when Value lies outside Minimum..Maximum, so the card
                // amount is clamped first; for example, paid 50 with a card part of 80 starts the
                // refund at 50.
                numRefund.Value = Math.Min(ticket.CardPayment, numRefund.Maximum);
                AddRow("Refund to card", numRefund);
                // Only SmartPay terminals can refund.
                terminals = terminals.OfType<SmartPayTerminal>();
                btnPay.Text = "Refund";
            }
            else
            {
                AddRow("Amount due", new Label { Name = "labDue", AutoSize = true, Text = _due.ToString("C") });
                var voucher = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                voucher.Controls.Add(numVoucher);
                voucher.Controls.Add(chkVoucherPercent);
                AddRow("Voucher", voucher);
                AddRow("Cash", numCash);
                AddRow("Card", numCard);
                // The whole amount due starts on the card, clamped to the box's 1,000,000 maximum.
                numCard.Value = Math.Min(_due, numCard.Maximum);
                // Card is the balancing field: only voucher, percent flag and cash refill it, so a
                // card amount typed by hand stays until one of those changes.
                numVoucher.ValueChanged += (s, e) => FillCardPart();
                chkVoucherPercent.CheckedChanged += (s, e) => FillCardPart();
                numCash.ValueChanged += (s, e) => FillCardPart();
                btnPay.Text = "Pay";
            }
            foreach (IPaymentTerminal t in terminals)
            {
                cmbTerminal.Items.Add(new TerminalItem { Terminal = t, Name = t.GetName() });
            }
            AddRow("Terminal", cmbTerminal);
            AddRow("Terminal status", labTerminalStatus);
            // The result label gets a row of its own spanning both columns, below the last AddRow
            // row.
            _table.Controls.Add(labResult, 0, _table.RowCount);
            _table.SetColumnSpan(labResult, 2);
            _table.RowCount++;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnPay);
            // The fill table is added before the bottom panel, so the later, bottom-docked panel
            // takes its space first and the table fills the rest.
            Controls.Add(_table);
            Controls.Add(buttons);
            CancelButton = btnCancel;

            // The async lambda runs on the UI thread; both handlers report terminal and save
            // failures in labResult.
            btnPay.Click += async (s, e) => await (_refund ? RefundAsync() : PayAsync());
            // Each selection starts a status check; ShowTerminalStatusAsync drops answers for a
            // terminal that is no longer selected.
            cmbTerminal.SelectedIndexChanged += async (s, e) => await ShowTerminalStatusAsync();
            if (cmbTerminal.Items.Count > 0)
            {
                // Selecting only after both handlers are attached starts the first status check.
                cmbTerminal.SelectedIndex = 0;
            }
            else
            {
                labTerminalStatus.Text = _refund ? "No terminal that can refund a card payment is set up." : "No payment terminal is set up.";
            }
        }

        private static NumericUpDown NewAmount(string name)
        {
            return new NumericUpDown { Name = name, DecimalPlaces = 2, Maximum = 1000000, Width = 120, ThousandsSeparator = true };
        }

        /// <summary>
        /// Puts a caption in column 0 and the control in column 1 of the next row, then grows
        /// RowCount, so rows appear in call order.
        /// </summary>
        private void AddRow(string label, Control control)
        {
            _table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, _table.RowCount);
            _table.Controls.Add(control, 1, _table.RowCount);
            _table.RowCount++;
        }

        private IPaymentTerminal SelectedTerminal
        {
            get { return (cmbTerminal.SelectedItem as TerminalItem)?.Terminal; }
        }

        /// <summary>
        /// The voucher as an amount: a percentage is taken of the ticket's total including tax, as Ticket.Pay does.
        /// </summary>
        private decimal VoucherAmount
        {
            // Example: with a total of 200 and 10 with the percent box checked, 200 × (10 / 100) =
            // 20; unchecked, 10 is taken as the amount.
            get { return BillingInfo.RoundMoney(chkVoucherPercent.Checked ? _vm.Ticket.TotalChargeIncTax * (numVoucher.Value / 100) : numVoucher.Value, 2); }
        }

        /// <summary>
        /// The card part takes what the voucher and cash leave of the amount due.
        /// </summary>
        private void FillCardPart()
        {
            // Example: due 100, voucher 20 and cash 30 give 50 on the card; cash 120 gives -40,
            // which Math.Max raises to 0.
            numCard.Value = Math.Min(numCard.Maximum, Math.Max(0, _due - VoucherAmount - numCash.Value));
        }

        private async Task ShowTerminalStatusAsync()
        {
            IPaymentTerminal terminal = SelectedTerminal;
            if (terminal == null)
            {
                return;
            }
            // Shown until the terminal answers or throws.
            labTerminalStatus.Text = "Checking the terminal...";
            TerminalStatusResult status;
            try
            {
                status = await terminal.GetStatusAsync();
            }
            catch (Exception ex)
            {
                // e.g. a SmartPay cloud URL that is no URL
                status = new TerminalStatusResult(TerminalStatus.Unknown, ex.Message);
            }
            // The await lets the user pick another terminal or close the form meanwhile; only a
            // reply for the still-selected terminal is shown, so a slow earlier reply cannot
            // overwrite a later one.
            if (!IsDisposed && terminal == SelectedTerminal)
            {
                labTerminalStatus.Text = WithError(PaymentTerminalHelper.GetTerminalStatusText(status.Status), status.Error);
            }
        }

        private static string WithError(string text, string error)
        {
            return string.IsNullOrWhiteSpace(error) ? text : text + " " + error;
        }

        /// <summary>
        /// The window stays open while a terminal works on a transaction, so its answer is always saved or shown.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A cancel set by an earlier handler is kept; Cancel is disabled only between the two
            // SetBusy calls around a terminal transaction.
            e.Cancel = e.Cancel || !btnCancel.Enabled;
            base.OnFormClosing(e);
        }

        private void SetBusy(bool busy, string message)
        {
            btnPay.Enabled = btnCancel.Enabled = cmbTerminal.Enabled = !busy;
            // Progress text in the normal colour while busy; results and errors in dark red.
            labResult.ForeColor = busy ? SystemColors.ControlText : Color.DarkRed;
            labResult.Text = message;
        }

        private void Saved()
        {
            // On a form shown with ShowDialog, setting DialogResult closes it; a form shown
            // modelessly needs the explicit Close.
            DialogResult = DialogResult.OK;
            if (!Modal)
            {
                Close();
            }
        }

        private async Task PayAsync()
        {
            // The amount boxes stay enabled during the terminal call, so the values are read once
            // here and the same ones go to the terminal and to PayAndSave.
            decimal voucher = numVoucher.Value, cash = numCash.Value, card = numCard.Value;
            bool percent = chkVoucherPercent.Checked;
            decimal total = BillingInfo.RoundMoney(VoucherAmount + cash + card, 2);
            // Example: due 100, voucher 10% of 200 = 20, cash 30 and card 50 give 100 and pass;
            // card 49 gives 99 and stops here with nothing charged.
            if (total != _due)
            {
                labResult.Text = string.Format("The voucher, cash and card ({0:C}) must add up to the amount due ({1:C}).", total, _due);
                return;
            }
            // The ticket number is the reference sent to the terminal, and the id saved when there
            // is no card part or the terminal returns no id.
            string transactionId = _vm.Ticket.TicketNumber;
            string receipt = null;
            // With no card part no terminal is needed: the payment is saved at once with a null
            // receipt.
            if (card > 0)
            {
                IPaymentTerminal terminal = SelectedTerminal;
                if (terminal == null)
                {
                    labResult.Text = "Choose the payment terminal for the card part.";
                    return;
                }
                SetBusy(true, string.Format("Paying {0:C} by card on {1}...", card, terminal.GetName()));
                TransactionResult result;
                try
                {
                    // An exception becomes a Failed result, so the one path below logs it, shows
                    // it and re-enables the buttons.
                    result = await terminal.PurchaseByCardAsync(transactionId, card);
                }
                catch (Exception ex)
                {
                    result = new TransactionResult(TransactionResultEnum.Failed, ex.Message, ex);
                }
                Logger.Info(LogSource, string.Format("Card payment of ticket {0} on \"{1}\": {2} {3}", transactionId, terminal.GetName(), result.Result, result.Error));
                SetBusy(false, WithError(PaymentTerminalHelper.GetTransactionResultText(result.Result), result.Error));
                // Anything but OkAccepted leaves the ticket unsaved, with the terminal's text
                // already in labResult.
                if (result.Result != TransactionResultEnum.OkAccepted)
                {
                    return;
                }
                // The terminal's TransactionId wins, then its TransactionRef, then the ticket
                // number.
                transactionId = result.TransactionId ?? result.TransactionRef ?? transactionId;
                // The receipt comes from the result, else from a SmartPayResponse detail's
                // Data.Receipt, else stays null.
                receipt = result.Receipt ?? (result.Detail as SmartPayResponse)?.Data?.Receipt;
            }
            try
            {
                // The raw voucher value and the percent flag are saved, not VoucherAmount. If this
                // throws after an accepted card payment, the form stays open with the message and
                // this method does nothing to the card transaction.
                _vm.PayAndSave(voucher, percent, cash, card, transactionId, receipt);
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, string.Format("Saving the payment of ticket {0} failed: {1}", _vm.Ticket.TicketNumber, ex));
                labResult.Text = "The payment could not be saved: " + ex.Message;
                return;
            }
            Saved();
        }

        private async Task RefundAsync()
        {
            decimal amount = numRefund.Value;
            // Null both when nothing is selected and when the selection is not a SmartPayTerminal.
            var terminal = SelectedTerminal as SmartPayTerminal;
            // The amount is checked before the terminal, so a zero refund is reported first.
            if (amount <= 0)
            {
                labResult.Text = "Enter the amount to refund.";
                return;
            }
            if (terminal == null)
            {
                labResult.Text = "Choose the terminal to refund on.";
                return;
            }
            // The ticket number is sent as the refund's reference and saved when the terminal
            // returns no TransactionId.
            string transRef = _vm.Ticket.TicketNumber;
            SetBusy(true, string.Format("Refunding {0:C} on {1}...", amount, terminal.GetName()));
            TransactionResult result;
            try
            {
                result = await terminal.RefundAsync(transRef, amount);
            }
            catch (Exception ex)
            {
                result = new TransactionResult(TransactionResultEnum.Failed, ex.Message, ex);
            }
            Logger.Info(LogSource, string.Format("Refund of ticket {0} on \"{1}\": {2} {3}", transRef, terminal.GetName(), result.Result, result.Error));
            SetBusy(false, WithError(PaymentTerminalHelper.GetTransactionResultText(result.Result), result.Error));
            // A refund the terminal did not accept is not saved.
            if (result.Result != TransactionResultEnum.OkAccepted)
            {
                return;
            }
            try
            {
                // If saving fails after an accepted refund, the form stays open with the message.
                _vm.RefundAndSave(amount, result.TransactionId ?? transRef);
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, string.Format("Saving the refund of ticket {0} failed: {1}", transRef, ex));
                labResult.Text = "The refund could not be saved: " + ex.Message;
                return;
            }
            Saved();
        }
    }
}
