/*
 * Binds one TicketViewModel to the editor views and to its own header, sub-ticket and button
 * areas, and routes edits through the view model. A change handler updates the ticket, calls
 * Validate and redraws with RefreshAll; where the charge may change, it awaits
 * RecalculateTotalChargeAsync and redraws again. The view model's ValidationResultUpdated,
 * BillingUpdated and WeightUpdated events redraw only their own parts between those steps.
 * ViewModel must be set before the form is shown. Save, Complete and Pay end in AfterSave, which
 * closes the window with OK, and a sub-ticket is edited in a nested instance of this form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GenLib.Utils;
using RMSLib.AppData;
using WeighbridgeModule.Helper;
using WeighbridgeModule.Model;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.PictureViews;
using WeighbridgeModule.TicketEditorViews;
using WeighbridgeModule.Utils;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule
{
    /// <summary>
    /// The ticket window: the weight, booking and route editor views of one TicketViewModel, its
    /// waste type (with its waste ID where one is required), container type and sub-location, charge, sub-tickets and the view model's validation. Save and
    /// Complete are refused while the view model reports errors for them; after a master ticket is
    /// saved the traffic lights are switched for the truck. A sub-ticket opens in a window of its
    /// own kind. The picture list and the Pay, Refund and Print buttons have their places here for
    /// the pictures, payment and docket windows.
    /// </summary>
    internal class TicketEditorForm : Form
    {
        private static readonly string LogSource = "TicketEditorForm";
        private readonly FormLogger m_formLogger = new FormLogger(LogSource);
        private TicketViewModel _viewModel;
        /// <summary>
        /// Set while RefreshTypes writes the combo selections from the ticket. The waste and
        /// container SelectionChangeCommitted handlers return at once while it is set.
        /// </summary>
        private bool _refreshing;

        public TicketEditorForm()
        {
            InitializeComponent();
            m_formLogger.AttachFormLifeCycleLogging(this);
            m_formLogger.AttachButtonLogging(this);
        }

        /// <summary>
        /// Set before the window is shown: the views read it when they load.
        /// </summary>
        internal TicketViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // The setter dereferences value, so a null view model throws here. Each assignment
                // also binds the four views and refreshes the booking view.
                _viewModel = value;
                // The views show the validation as they load.
                value.Validate();
                weightEditorView.ViewModel = value;
                bookingEditorView.ViewModel = value;
                routeEditorView.ViewModel = value;
                pictureListView.ViewModel = value;
                // The booking view takes the customer number from its label when it loads.
                bookingEditorView.RefreshView();
            }
        }

        /// <summary>
        /// The first RefreshAll shows the ticket at once. The charge recalculation is then awaited,
        /// and a second RefreshAll shows the new total.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var vm = ViewModel;
            Ticket ticket = vm.Ticket;
            // A sub-ticket's title names its master ticket number; any other ticket shows its own
            // number.
            Text = (ticket.IsSubTicket ? "Sub-ticket of #" + ticket.MasterTicketNumber : "Ticket #" + vm.TicketNumber) + " - " + ticket.TruckNumber;

            // The waste types that have a price, one for each service function.
            cmbWasteType.Format += (s, ev) => { var w = (WasteType)ev.ListItem; ev.Value = $"{w.Code} {w.Description} ({w.ServiceFunction})"; };
            // Inactive waste types are left out, except the code already on the ticket, so an
            // existing selection can still be shown.
            cmbWasteType.Items.AddRange(vm.Session.WasteTypesWithPrice.Where(x => x.Active || x.Code == ticket.WasteType).Cast<object>().ToArray());
            cmbContainerType.DisplayMember = nameof(ContainerType.Description);
            // Only container types that the view model accepts for the ticket's truck are offered.
            cmbContainerType.Items.AddRange(vm.Session.ContainerTypes.Where(x => vm.ContainerTypeSupportedByTruck(x.Code, vm.Truck)).Cast<object>().ToArray());

            bool sub = ticket.IsSubTicket;
            btnComplete.Visible = !sub;
            panelSubTickets.Visible = !sub;

            // These handlers are removed in OnFormClosed through _viewModel, which must therefore
            // still be the same view model at close.
            vm.ValidationResultUpdated += ViewModel_ValidationResultUpdated;
            vm.BillingUpdated += ViewModel_BillingUpdated;
            vm.WeightUpdated += ViewModel_WeightUpdated;

            vm.Validate();
            RefreshAll();
            await vm.RecalculateTotalChargeAsync();
            RefreshAll();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _viewModel.ValidationResultUpdated -= ViewModel_ValidationResultUpdated;
            _viewModel.BillingUpdated -= ViewModel_BillingUpdated;
            _viewModel.WeightUpdated -= ViewModel_WeightUpdated;
            base.OnFormClosed(e);
        }

        void ViewModel_ValidationResultUpdated(object sender, EventArgs e)
        {
            RefreshTypes();
            RefreshValidation();
        }

        void ViewModel_BillingUpdated(object sender, StatusMessageEventArgs e)
        {
            RefreshCharge();
        }

        void ViewModel_WeightUpdated(object sender, EventArgs e)
        {
            RefreshButtons();
        }

        /// <summary>
        /// Rebuilds every part of the window from the view model. It is called after each change,
        /// so it must not raise the change events it answers.
        /// </summary>
        void RefreshAll()
        {
            var vm = ViewModel;
            Ticket ticket = vm.Ticket;
            labTicket.Text = $"#{vm.TicketNumber}  {vm.Status}  Truck {ticket.TruckNumber} {ticket.TruckPlateNumber}";
            txtWasteId.Text = ticket.WasteId;
            RefreshTypes();
            cmbSubLocation.Items.Clear();
            cmbSubLocation.Items.AddRange(vm.GetMatchedSubLocations().Cast<object>().ToArray());
            // The sub-location is matched with SiteNumHelper.IsSame rather than plain equality.
            // With no match the selection is cleared.
            cmbSubLocation.SelectedItem = cmbSubLocation.Items.Cast<Vendor>().FirstOrDefault(x => SiteNumHelper.IsSame(x.Id, ticket.SubLocationId));
            // The waste type, sub-location and waste ID are enabled or disabled together.
            cmbWasteType.Enabled = cmbSubLocation.Enabled = txtWasteId.Enabled = vm.WasteTypeEnabled;
            cmbContainerType.Enabled = vm.ContainerTypeEnabled;

            pictureListView.UpdateView();
            weightEditorView.RefreshView();
            weightEditorView.RefreshWeight();
            bookingEditorView.RefreshView();
            bookingEditorView.UpdateAmendableFields();
            routeEditorView.UpdateAmendableFields();

            lstSubTickets.Items.Clear();
            foreach (Ticket s in ticket.SubTickets)
                lstSubTickets.Items.Add($"{s.WasteType}  {vm.FormatWeightText(s.WeightNet)}  {(vm.PriceHidden ? TicketViewModel.HiddenPriceMask : s.TotalChargeIncTax.ToString("C"))}");
            RefreshCharge();
            RefreshValidation();
        }

        /// <summary>
        /// The waste and container types (and whether a waste ID is asked) follow the ticket, whichever view had
        /// the view model change them.
        /// </summary>
        void RefreshTypes()
        {
            Ticket ticket = ViewModel.Ticket;
            _refreshing = true;
            // Both the code and the service function must match, because the same waste code can
            // be listed once for each service function.
            cmbWasteType.SelectedItem = cmbWasteType.Items.Cast<WasteType>().FirstOrDefault(x => x.Code == ticket.WasteType && x.ServiceFunction == ticket.ServiceFunction);
            cmbContainerType.SelectedItem = cmbContainerType.Items.Cast<ContainerType>().FirstOrDefault(x => x.Code == ticket.ContainerType);
            _refreshing = false;
            // The waste ID label and box appear only when the view model requires a waste ID for
            // the current waste type.
            labWasteId.Visible = txtWasteId.Visible = ViewModel.WasteIdRequired;
        }

        void RefreshCharge()
        {
            var vm = ViewModel;
            labCharge.Text = "Total: " + (vm.PriceHidden ? TicketViewModel.HiddenPriceMask : vm.Ticket.GrandTotalChargeIncTax.ToString("C"));
        }

        void RefreshValidation()
        {
            var vm = ViewModel;
            // Nothing is drawn until Validate has produced a result for saving.
            if (vm.ValidationResultForSaving == null) return;
            // The saving and completing results are merged, so the label lists the problems for
            // both actions together.
            var all = ValidationResult.Combine(vm.ValidationResultForSaving, vm.ValidationResultForCompleting, true);
            labValidation.Text = (all.GetAllErrorMessages() + all.GetAllWarningMessages()).Trim();
            // Pink marks errors and khaki marks warnings only; with neither, the area takes the
            // normal control colour.
            labValidation.BackColor = all.HasError ? Color.Pink : all.HasWarning ? Color.Khaki : SystemColors.Control;
            // The area grows with the messages, so each of them can be read.
            labValidation.Height = Math.Max(64, TextRenderer.MeasureText(labValidation.Text, labValidation.Font, new Size(labValidation.ClientSize.Width - 8, 0), TextFormatFlags.WordBreak).Height + 8);
            // Only the waste ID box is highlighted, when the merged result holds a message for the
            // WasteId field.
            txtWasteId.BackColor = all.FindByFieldName("WasteId") != null ? Color.Pink : SystemColors.Window;
            RefreshButtons();
        }

        void RefreshButtons()
        {
            var vm = ViewModel;
            if (vm.ValidationResultForSaving == null) return;
            btnSave.Enabled = !vm.AllFieldsReadOnly && vm.SaveButtonEnabled;
            btnComplete.Enabled = vm.CompleteButtonEnabled;
            btnCorrection.Enabled = vm.MakeCorrectionEnabled;
            // A sub-ticket can be added only while waste types are editable and the ticket has
            // fewer than MaxSubTicketCount sub-tickets.
            btnAddSubTicket.Enabled = vm.WasteTypeEnabled && vm.Ticket.SubTickets.Count < TicketViewModel.MaxSubTicketCount;
            // Editing needs a selected row and critical fields that are not read-only.
            btnEditSubTicket.Enabled = !vm.CriticalFieldsReadOnly && lstSubTickets.SelectedIndex >= 0;
            btnPay.Visible = !vm.Ticket.IsSubTicket;
            btnPay.Enabled = vm.ReadyToPay;
            btnRefund.Visible = vm.Ticket.Paid;
            // Print is shown only once the ticket has left the New status and the view model
            // enables printing.
            btnPrint.Visible = vm.Ticket.Status != TicketStatus.New && vm.PrintButtonEnabled;
        }

        void btnPrint_Click(object sender, EventArgs e)
        {
            // A non-empty message means the docket could not be made; an empty one means both
            // output names were filled in.
            string message = ViewModel.GeneratePrintDocket(out string pdfFilename, out string jasperFilename);
            if (!string.IsNullOrEmpty(message))
            {
                m_formLogger.ShowMessageBox(this, message, "Docket", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return;
            }
            using (var review = new PdfReviewForm { PdfFilename = pdfFilename, ShowAttachButton = true })
                if (review.ShowDialog(this) == DialogResult.OK) ViewModel.AddAttachmentToTicket(pdfFilename, "Docket");
        }

        void btnPay_Click(object sender, EventArgs e)
        {
            // The Refund button is also wired to this handler, so it opens the same payment
            // window. A payment confirmed with OK closes the ticket window through AfterSave.
            using (var form = new PaymentForm(ViewModel))
                if (form.ShowDialog(this) == DialogResult.OK) AfterSave();
        }

        async void cmbWasteType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Returns while RefreshTypes is writing the selection, so only a user's choice changes
            // the ticket.
            if (_refreshing) return;
            var vm = ViewModel;
            var wasteType = cmbWasteType.SelectedItem as WasteType;
            // The waste type is applied before its questions are asked, so the questions are read
            // for the updated ticket.
            vm.UpdateWasteType(wasteType);
            AskWasteTypeQuestions(wasteType);
            vm.Validate();
            RefreshAll();
            await vm.RecalculateTotalChargeAsync();
            RefreshAll();
        }

        /// <summary>
        /// A waste type with special instructions or questions shows its alert with them; the answers go onto
        /// the ticket, and one left unanswered keeps the ticket from being saved.
        /// </summary>
        void AskWasteTypeQuestions(WasteType wasteType)
        {
            Ticket ticket = ViewModel.Ticket;
            var questions = wasteType == null ? null : Question.GetQuestions(ViewModel.Session, wasteType, ticket);
            // With no waste type the answers are cleared. With one, the alert opens only when
            // there are questions or special instructions; instructions alone still show it.
            if (questions == null || questions.Count == 0 && string.IsNullOrWhiteSpace(wasteType.SpecialInstructions))
            {
                ticket.WasteTypeQuestionsAnswers = string.Empty;
                return;
            }
            using (var form = new WasteTypeAlertForm { Title = wasteType.Description, Message = wasteType.SpecialInstructions, Questions = questions })
            {
                form.ShowDialog(this);
            }
            // The answers are collected after the dialog closes, however it was closed.
            ticket.WasteTypeQuestionsAnswers = Question.ConcateQuestionsAnswers(questions);
        }

        void txtWasteId_TextChanged(object sender, EventArgs e)
        {
            // The ticket keeps the trimmed text, and Validate runs on every keystroke so the
            // highlight follows the typing.
            ViewModel.Ticket.WasteId = txtWasteId.Text.Trim();
            ViewModel.Validate();
        }

        void cmbSubLocation_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The view model receives the list position, which is -1 when nothing is selected.
            ViewModel.UpdateSubLocation(cmbSubLocation.SelectedIndex);
            ViewModel.Validate();
        }

        async void cmbContainerType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_refreshing) return;
            var vm = ViewModel;
            // Clearing the selection stores an empty code rather than null.
            vm.UpdateContainerType((cmbContainerType.SelectedItem as ContainerType)?.Code ?? string.Empty);
            vm.Validate();
            await vm.RecalculateTotalChargeAsync();
            RefreshAll();
        }

        /// <summary>
        /// Hands the views' fields to the view model and validates the ticket with its sub-tickets;
        /// the errors that stop it, or null.
        /// </summary>
        string ValidateForSaving(bool complete)
        {
            // The booking and route views write their fields first, so validation sees the values
            // on screen.
            var vm = ViewModel;
            bookingEditorView.SaveDataToViewModel();
            routeEditorView.SaveDataToViewModel();
            vm.Validate();
            vm.ValidateSubTickets(out ValidationResult subForComplete, out ValidationResult subForSave);
            // Complete checks the completing results and Save the saving results, each merged with
            // the matching sub-ticket result. Only errors block; warnings pass.
            var result = ValidationResult.Combine(complete ? vm.ValidationResultForCompleting : vm.ValidationResultForSaving, complete ? subForComplete : subForSave);
            return result.HasError ? result.GetAllErrorMessages() : null;
        }

        void btnSave_Click(object sender, EventArgs e)
        {
            string errors = ValidateForSaving(false);
            if (errors != null)
            {
                m_formLogger.ShowMessageBox(this, errors, "The ticket cannot be saved", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            // Validation passed, so the ticket is saved, and AfterSave then closes the window with
            // OK.
            ViewModel.Save();
            AfterSave();
        }

        void btnComplete_Click(object sender, EventArgs e)
        {
            string errors = ValidateForSaving(true);
            if (errors != null)
            {
                m_formLogger.ShowMessageBox(this, errors, "The ticket cannot be completed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            ViewModel.SaveAsCompleted();
            AfterSave();
        }

        /// <summary>
        /// A failure to switch the traffic lights is only logged. The window still closes with OK,
        /// because the ticket is already saved.
        /// </summary>
        void AfterSave()
        {
            // Sub-tickets skip the traffic lights; only a master ticket switches them for the
            // truck.
            if (!ViewModel.Ticket.IsSubTicket)
            {
                try
                {
                    ViewModel.TurnTrafficLightToGreen();
                }
                catch (Exception ex)
                {
                    Logger.Error(LogSource, $"Failed to switch the traffic lights: {ex.Message}");
                }
            }
            DialogResult = DialogResult.OK;
        }

        void btnCorrection_Click(object sender, EventArgs e)
        {
            // With no warning the correction is made without asking. With a warning, the default
            // answer is No.
            string warning = ViewModel.GetWarningBeforeMakingCorrection();
            if (warning != null && m_formLogger.ShowMessageBox(this, warning + "\nMake a correction?", "Correction", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // The window stays open after a correction, and the form is revalidated and redrawn.
            ViewModel.MakeCorrection();
            ViewModel.Validate();
            RefreshAll();
        }

        void btnAddSubTicket_Click(object sender, EventArgs e)
        {
            // The new sub-ticket joins the list only when its window returns OK. Its view model is
            // disposed either way when the using block ends.
            using (var subvm = ViewModel.AddSubTicket())
            {
                if (ShowSubTicket(subvm))
                    ViewModel.Ticket.SubTickets.Add(subvm.Ticket);
            }
            // Runs even when the sub-ticket window was cancelled, marking the ticket modified and
            // recalculating the charge.
            SubTicketsChanged();
        }

        void btnEditSubTicket_Click(object sender, EventArgs e)
        {
            int index = lstSubTickets.SelectedIndex;
            if (index < 0) return;
            using (var subvm = ViewModel.EditSubTicket(index))
            {
                // A saved sub-ticket is edited on a copy (its weights through a correction), which
                // takes its place.
                if (ShowSubTicket(subvm))
                    ViewModel.Ticket.SubTickets[index] = subvm.Ticket;
            }
            SubTicketsChanged();
        }

        bool ShowSubTicket(TicketViewModel subvm)
        {
            // The initializer runs the ViewModel setter, so the nested form is bound before it is
            // shown.
            using (var form = new TicketEditorForm { ViewModel = subvm })
                return form.ShowDialog(this) == DialogResult.OK;
        }

        async void SubTicketsChanged()
        {
            // The ticket is marked modified before the charge is recalculated, then validated and
            // redrawn.
            ViewModel.TicketIsModified = true;
            await ViewModel.RecalculateTotalChargeAsync();
            ViewModel.Validate();
            RefreshAll();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private Label labTicket;
        private ComboBox cmbWasteType;
        private Label labWasteId;
        private TextBox txtWasteId;
        private ComboBox cmbContainerType;
        private ComboBox cmbSubLocation;
        private WeightEditorView weightEditorView;
        private BookingEditorView bookingEditorView;
        private RouteEditorView routeEditorView;
        private Panel panelPictures;
        /// <summary>
        /// Created in the field initializer, so it exists before InitializeComponent places it in
        /// panelPictures.
        /// </summary>
        private PictureListView pictureListView = new PictureListView { Name = "pictureListView", Dock = DockStyle.Fill };
        private Panel panelSubTickets;
        private ListBox lstSubTickets;
        private Button btnAddSubTicket;
        private Button btnEditSubTicket;
        private Label labCharge;
        private Label labValidation;
        private Button btnSave;
        private Button btnComplete;
        private Button btnCorrection;
        private Button btnPay;
        private Button btnRefund;
        private Button btnPrint;
        private Button btnCancel;

        /// <summary>
        /// Builds the layout in code. The Fill panel of editors is added first, so it takes the
        /// space left after the buttons, the validation area, the header and the picture panel are
        /// docked. The validation area starts at 64 pixels high, the same minimum RefreshValidation
        /// keeps.
        /// </summary>
        private void InitializeComponent()
        {
            labTicket = new Label { Name = "labTicket", AutoSize = true, Margin = new Padding(3, 8, 20, 3), Font = new Font(Font, FontStyle.Bold) };
            cmbWasteType = new ComboBox { Name = "cmbWasteType", DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, FormattingEnabled = true };
            labWasteId = new Label { Name = "labWasteId", Text = "Waste ID:", AutoSize = true, Margin = new Padding(3, 8, 0, 3), Visible = false };
            txtWasteId = new TextBox { Name = "txtWasteId", Width = 100, Visible = false };
            cmbContainerType = new ComboBox { Name = "cmbContainerType", DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
            cmbSubLocation = new ComboBox { Name = "cmbSubLocation", DropDownStyle = ComboBoxStyle.DropDownList, Width = 150, DisplayMember = nameof(Vendor.Name) };
            weightEditorView = new WeightEditorView { Name = "weightEditorView" };
            bookingEditorView = new BookingEditorView { Name = "bookingEditorView" };
            routeEditorView = new RouteEditorView { Name = "routeEditorView" };
            panelPictures = new Panel { Name = "panelPictures", Dock = DockStyle.Right, Width = 260, BorderStyle = BorderStyle.FixedSingle };
            panelSubTickets = new Panel { Name = "panelSubTickets", Size = new Size(540, 90) };
            lstSubTickets = new ListBox { Name = "lstSubTickets", Location = new Point(0, 0), Size = new Size(420, 88) };
            btnAddSubTicket = new Button { Name = "btnAddSubTicket", Text = "Add sub-ticket", Location = new Point(426, 0), Size = new Size(110, 28) };
            btnEditSubTicket = new Button { Name = "btnEditSubTicket", Text = "Edit sub-ticket", Location = new Point(426, 32), Size = new Size(110, 28) };
            labCharge = new Label { Name = "labCharge", AutoSize = true, Margin = new Padding(3, 8, 20, 3), Font = new Font(Font.FontFamily, 11f, FontStyle.Bold) };
            labValidation = new Label { Name = "labValidation", Dock = DockStyle.Bottom, Height = 64, Padding = new Padding(4) };
            btnSave = new Button { Name = "btnSave", Text = "&Save", Size = new Size(90, 32) };
            btnComplete = new Button { Name = "btnComplete", Text = "C&omplete", Size = new Size(90, 32) };
            btnCorrection = new Button { Name = "btnCorrection", Text = "Co&rrection", Size = new Size(90, 32) };
            btnPay = new Button { Name = "btnPay", Text = "&Pay...", Size = new Size(90, 32), Visible = false };
            btnRefund = new Button { Name = "btnRefund", Text = "Re&fund...", Size = new Size(90, 32), Visible = false };
            btnPrint = new Button { Name = "btnPrint", Text = "Pr&int", Size = new Size(90, 32), Visible = false };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", Size = new Size(90, 32) };

            var header = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            header.Controls.AddRange(new Control[] { labTicket, new Label { Text = "Waste:", AutoSize = true, Margin = new Padding(3, 8, 0, 3) }, cmbWasteType, labWasteId, txtWasteId,
                new Label { Text = "Container:", AutoSize = true, Margin = new Padding(3, 8, 0, 3) }, cmbContainerType,
                new Label { Text = "Sub-location:", AutoSize = true, Margin = new Padding(3, 8, 0, 3) }, cmbSubLocation });
            var editors = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            panelSubTickets.Controls.AddRange(new Control[] { lstSubTickets, btnAddSubTicket, btnEditSubTicket });
            editors.Controls.AddRange(new Control[] { weightEditorView, bookingEditorView, routeEditorView, panelSubTickets });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.LeftToRight };
            buttons.Controls.AddRange(new Control[] { labCharge, btnSave, btnComplete, btnCorrection, btnPay, btnRefund, btnPrint, btnCancel });

            cmbWasteType.SelectionChangeCommitted += cmbWasteType_SelectionChangeCommitted;
            cmbContainerType.SelectionChangeCommitted += cmbContainerType_SelectionChangeCommitted;
            txtWasteId.TextChanged += txtWasteId_TextChanged;
            cmbSubLocation.SelectionChangeCommitted += cmbSubLocation_SelectionChangeCommitted;
            lstSubTickets.SelectedIndexChanged += (s, e) => RefreshButtons();
            btnAddSubTicket.Click += btnAddSubTicket_Click;
            btnEditSubTicket.Click += btnEditSubTicket_Click;
            btnSave.Click += btnSave_Click;
            btnComplete.Click += btnComplete_Click;
            btnCorrection.Click += btnCorrection_Click;
            btnCancel.Click += btnCancel_Click;
            btnPay.Click += btnPay_Click;
            btnPrint.Click += btnPrint_Click;
            panelPictures.Controls.Add(pictureListView);
            btnRefund.Click += btnPay_Click;

            Controls.Add(editors);
            Controls.Add(panelPictures);
            Controls.Add(header);
            Controls.Add(labValidation);
            Controls.Add(buttons);
            CancelButton = btnCancel;
            Text = "Ticket";
            ClientSize = new Size(920, 760);
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
