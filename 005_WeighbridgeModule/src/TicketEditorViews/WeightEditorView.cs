/*
 * Shows a weighing ticket's in, out and net weights, the gross weight limit and the scheduled
 * weight, and lets the user capture weights from the selected scale, type them in by hand or pick
 * a tare weight. OnLoad subscribes to view-model events that funnel into RefreshWeight (values,
 * captions, limit label, tare button) and RefreshView (visibility, validation colours,
 * truck/trailer tab state). ViewModel must be assigned before the control loads, because OnLoad
 * and every handler read it without a null check. An owned overweight warning form opens by itself
 * only the first time a limit is exceeded; after that it opens from the limit label, and it closes
 * whenever no limit is exceeded.
 */
using System;

using System.Windows.Forms;
using RMSLib.AppData;
using WeighbridgeModule.Model;
using WeighbridgeModule.Properties;
using WeighbridgeModule.ViewModel;
using GenLib.Utils;
using GenLib.Periphery.Scale;
using WeighbridgeModule.Utils;
using System.Drawing;

namespace WeighbridgeModule.TicketEditorViews
{
    public partial class WeightEditorView : UserControl
    {
        /// <summary>
        /// Named logger; it is hooked to the control's buttons in the constructor.
        /// </summary>
        private readonly FormLogger m_formLogger = new FormLogger("WeightEditorView");
        private TicketViewModel _viewModel;
        /// <summary>
        /// Limit handed to the warning form: the exceeded combined truck-and-trailer limit if there
        /// is one, otherwise the current part's limit.
        /// </summary>
        private GrossWeightLimitInfo _exceededWeightLimit;
        /// <summary>
        /// Null whenever the warning form is not open; the FormClosed handler resets it.
        /// </summary>
        private OverweightWarningForm m_overweightWarningForm = null;
        /// <summary>
        /// Set on the first show and never cleared here, so the warning form opens by itself at
        /// most once per control.
        /// </summary>
        private bool m_haveShownOverweightWarning = false;

        /// <summary>
        /// Whether the last RefreshWeight found an exceeded limit; it lets a click on the limit
        /// label reopen the warning form.
        /// </summary>
        private bool _showOverWeightWarningForm = false;

        public WeightEditorView()
        {
          InitializeComponent();
          // Must follow InitializeComponent, because the buttons to log only exist after it.
          m_formLogger.AttachButtonLogging(this);
        }

        internal TicketViewModel ViewModel
        {
          get { return _viewModel; }
          set
          {
            _viewModel = value;
          }
        }

        protected override void OnLoad(EventArgs e)
        {
          base.OnLoad(e);

          // The designer has no view model, so everything below would fail at design time.
          if (DesignMode)
          {
            return;
          }

          // The scale picker accepts selections only while critical fields are editable.
          multiScaleView1.Selectable = !ViewModel.CriticalFieldsReadOnly;
          multiScaleView1.SelectedScaleChanged += MultiScaleView1_SelectedScaleChanged;

          if (!string.IsNullOrEmpty(ViewModel.SelectedScaleId))
          {
            multiScaleView1.SelectScale(ViewModel.SelectedScaleId);
          }

          this.ViewModel.WeightUpdated += ViewModel_WeightUpdated;
          this.ViewModel.BillingUpdated += ViewModel_BillingUpdated;
          this.ViewModel.LinkedBookingChanged += ViewModel_LinkedBookingChanged;
          this.ViewModel.ValidationResultUpdated += ViewModel_ValidationResultChanged;
          this.ViewModel.WeightCaptureStatusChanged += ViewModel_WeightCaptureStatusChanged;
          this.ViewModel.SelectedScaleIdChanged += ViewModel_SelectedScaleIndexChanged;

          // These handlers ignore their arguments, so nulls are passed to bring the view into line
          // with the view model's current state right away.
          ViewModel_WeightCaptureStatusChanged(null, null);
          ViewModel_SelectedScaleIndexChanged(null, null);
          OnSelectedTrailerChanged();
        }

        /// <summary>
        /// A black side badge and a bordered value mark a side that takes live data from its scale;
        /// dark grey and no border mark one that does not.
        /// </summary>
        private void ViewModel_WeightCaptureStatusChanged(object sender, EventArgs e)
        {
          var viewModel = this.ViewModel;
          txtWeightIn.BorderStyle = viewModel.CaptureLiveDataFromInScale
                                      ? BorderStyle.FixedSingle
                                      : BorderStyle.None;
          txtWeightOut.BorderStyle = viewModel.CaptureLiveDataFromOutScale
                                       ? BorderStyle.FixedSingle
                                       : BorderStyle.None;
          labScaleIn.BackColor = viewModel.CaptureLiveDataFromInScale
                                   ? Color.Black
                                   : Color.DarkGray;
          labScaleOut.BackColor = viewModel.CaptureLiveDataFromOutScale
                                    ? Color.Black
                                    : Color.DarkGray;
        }

        private void ViewModel_LinkedBookingChanged(object sender, Booking e)
        {
          RefreshWeight();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
          if (disposing && (components != null))
          {
            components.Dispose();
          }

          multiScaleView1.Dispose();
          base.Dispose(disposing);
        }

        void ViewModel_WeightUpdated(object sender, EventArgs e)
        {
          RefreshWeight();
        }

        void ViewModel_BillingUpdated(object sender, StatusMessageEventArgs e)
        {
          RefreshWeight();
        }

        /// <summary>
        /// Pushes the picker's choice back to the view model, with null when nothing is selected,
        /// then rechecks the Update buttons because they need a selected scale.
        /// </summary>
        void MultiScaleView1_SelectedScaleChanged(object sender, EventArgs e)
        {
          ViewModel.SelectedScaleId = multiScaleView1.SelectedScale == null ? null : multiScaleView1.SelectedScale.Scale.Id;
          UpdateAmendableFields();
        }

        /// <summary>
        /// Opposite direction: a scale id set on the view model moves the picker's selection.
        /// </summary>
        void ViewModel_SelectedScaleIndexChanged(object sender, EventArgs e)
        {
          var bookingScaleId = ViewModel.SelectedScaleId;
          multiScaleView1.SelectScale(bookingScaleId);
        }

        void ViewModel_ValidationResultChanged(object sender, EventArgs e)
        {
          RefreshView();
        }

        /// <summary>
        /// The selected tab takes panel2's background and no border so it looks joined to the
        /// weights panel; an unselected tab takes panel1's background with a border, and its text
        /// colour equals panel2's background. A disabled tab gets the not-available icon and loses
        /// its tooltip.
        /// </summary>
        private void UpdateTrailerButtonSelection(Label label, bool selected, bool enabled)
        {
          label.ForeColor = selected ? (enabled ? SystemColors.WindowText : SystemColors.GrayText) : panel2.BackColor;
          label.BackColor = selected ? panel2.BackColor : panel1.BackColor;
          label.BorderStyle = selected ? BorderStyle.None : BorderStyle.FixedSingle;
          if (!enabled)
          {
            label.Image = Resources.CommonSmallNotAvail;
            toolTip1.SetToolTip(label, null);
          }
        }

        /// <summary>
        /// Null or all-good validation gives the success icon. Errors take precedence over
        /// warnings. Icon and title belong to the single toolTip1, so they are set on every call
        /// before the text.
        /// </summary>
        private void UpdateTrailerButtonStatus(ValidationResult validation, Label label)
        {
          if (validation == null || validation.AllGood)
          {
            label.Image = Resources.CommonSmallSucc;
            toolTip1.SetToolTip(label, null);
          }
          else if (validation.HasError)
          {
            label.Image = Resources.CommonSmallError;
            toolTip1.ToolTipIcon = ToolTipIcon.Error;
            toolTip1.ToolTipTitle = "Error";
            toolTip1.SetToolTip(label, validation.GetAllErrorMessages());
          }
          else
          {
            label.Image = Resources.CommonSmallWarn;
            toolTip1.ToolTipIcon = ToolTipIcon.Warning;
            toolTip1.ToolTipTitle = "Warning";
            toolTip1.SetToolTip(label, validation.GetAllWarningMessages());
          }
        }

        /// <summary>
        /// Update needs the side enabled and a selected scale to read from; Modify is manual entry,
        /// so it needs only the side enabled.
        /// </summary>
        public void UpdateAmendableFields()
        {
          TicketViewModel viewModel = this.ViewModel;
          btnUpdateWeightIn.Enabled = (viewModel.WeightInEnabled && viewModel.SelectedScale != null);
          btnUpdateWeightOut.Enabled = (viewModel.WeightOutEnabled && viewModel.SelectedScale != null);

          btnModifyWeightIn.Enabled = viewModel.WeightInEnabled;
          btnModifyWeightOut.Enabled = viewModel.WeightOutEnabled;
        }

        /// <summary>
        /// Goes through the button, so the result is the same Click handler a user click runs.
        /// </summary>
        public void ClickWeightInButton()
        {
          btnUpdateWeightIn.PerformClick();
        }

        public void ClickWeightOutButton()
        {
          btnUpdateWeightOut.PerformClick();
        }

        /// <summary>
        /// Pink marks a field with a validation finding; the other case restores the normal control
        /// colour.
        /// </summary>
        private void SetTextBoxColor(Control box, bool hasError)
        {
          box.BackColor = hasError ? Color.Pink : SystemColors.Control;
        }

        /// <summary>
        /// The saving and completing results are merged, then filtered by the selected part's
        /// field-name prefix so only that part's fields colour the three weight boxes.
        /// </summary>
        public void RefreshView()
        {
          var readOnly = ViewModel.CriticalFieldsReadOnly;

          multiScaleView1.Visible = !readOnly;
          btnUpdateWeightIn.Visible = !readOnly;
          btnUpdateWeightOut.Visible = !readOnly;
          btnModifyWeightIn.Visible = !readOnly;
          btnModifyWeightOut.Visible = !readOnly;

          UpdateAmendableFields();

          var validation = ValidationResult.Combine(ViewModel.ValidationResultForSaving, ViewModel.ValidationResultForCompleting, true);
          var trailer = ViewModel.SelectedTrailer;
          var trailerValidation = validation
            .FilterByCategory(TicketViewModel.GetTrailerValidationFieldnamePrefix(trailer));
          SetTextBoxColor(txtWeightIn, trailerValidation.FindByFieldName("WeightInText") != null);
          SetTextBoxColor(txtWeightOut, trailerValidation.FindByFieldName("WeightOutText") != null);
          SetTextBoxColor(labNetWeight, trailerValidation.FindByFieldName("WeightNet") != null);

          // In combined mode the truck tab is stretched to the trailer tab's right edge, covering
          // the plus sign and trailer tab: 206 - 4 = 202 pixels with the designer layout. The
          // doubled ampersand shows as a single one, because a Label treats a lone ampersand as a
          // mnemonic prefix.
          if (ViewModel.SplitTruckTrailerWeight == SplitWeightType.Combined)
          {
            labTruckWeight.Width = labTrailerWeight.Right - labTruckWeight.Left;
            labTruckWeight.Text = "Truck && trailer combined";
            labEqualSign.Hide();
            labCombinedNetWeight.Hide();
          }
          else
          {
            labTruckWeight.Width = labTrailerWeight.Width;
            labTruckWeight.Text = "Truck";
            labEqualSign.Show();
            labCombinedNetWeight.Show();
          }
          UpdateTrailerButtonSelection(labTruckWeight, ViewModel.SelectedTrailer == 0, ViewModel.TruckEnabled);
          UpdateTrailerButtonSelection(labTrailerWeight, ViewModel.SelectedTrailer == 1, ViewModel.TrailerEnabled);

          // Prefix -1 selects findings that apply to the whole vehicle. If there are any, both
          // tabs show them; otherwise each enabled tab shows its own part's findings, and a
          // disabled tab keeps the not-available icon.
          var allGaValidation = validation.FilterByCategory(TicketViewModel.GetTrailerValidationFieldnamePrefix(-1));
          if (!allGaValidation.AllGood)
          {
            UpdateTrailerButtonStatus(allGaValidation, labTruckWeight);
            UpdateTrailerButtonStatus(allGaValidation, labTrailerWeight);
          }
          else
          {
            if (ViewModel.TruckEnabled)
            {
              var truckValidation = validation.FilterByCategory(TicketViewModel.GetTrailerValidationFieldnamePrefix(0));
              UpdateTrailerButtonStatus(truckValidation, labTruckWeight);
            }

            if (ViewModel.TrailerEnabled)
            {
              var trailerOnlyValidation = validation.FilterByCategory(TicketViewModel.GetTrailerValidationFieldnamePrefix(1));
              UpdateTrailerButtonStatus(trailerOnlyValidation, labTrailerWeight);
            }
          }
        }

        /// <summary>
        /// Fills the weight boxes, captions, limit label, tare button and scheduled weight from the
        /// view model and ticket.
        /// </summary>
        public void RefreshWeight()
        {
          var viewModel = _viewModel;
          var ticket = _viewModel.Ticket;
          var weighingTicket = _viewModel.WeighingTicket;

          var weightUnit = ticket.GetBillingUnitForWeight();

          Control weightIn = null;

          Control weightOut = null;

          // Icon choice: combined mode first, then trailer ticket, then the plain truck icon;
          // gross and tare each have all three.
          var withContainerBitmapIn = viewModel.SplitTruckTrailerWeight == SplitWeightType.Combined ? Resources.WeightGrossCombined
                                      : weighingTicket.IsTrailerTicket ? Resources.WeightGrossTrailer : Resources.WeightGross;
          var noContainerBitmapOut = viewModel.SplitTruckTrailerWeight == SplitWeightType.Combined ? Resources.WeightTareCombined
                                     : weighingTicket.IsTrailerTicket ? Resources.WeightTareTrailer : Resources.WeightTare;

          // For an In ticket the upper box is gross and the lower tare; an Out ticket swaps
          // captions and icons. weightIn always ends up on the gross box and weightOut on the tare
          // box. Any other service function leaves both null, which hides the limit label and the
          // tare button below.
          if (ticket.ServiceFunction == TicketServiceFunction.In)
          {
            labWeightIn.Text = "Gross:";
            labWeightOut.Text = "Tare:";
            labWeightIn.Image = withContainerBitmapIn;
            labWeightOut.Image = noContainerBitmapOut;
            
            weightIn = txtWeightIn;
            weightOut = txtWeightOut;
            
            btnTareWeight.Enabled = _viewModel.WeightOutEnabled;
          }
          else if (ticket.ServiceFunction == TicketServiceFunction.Out)
          {
            labWeightIn.Text = "Tare:";
            labWeightOut.Text = "Gross:";
            labWeightIn.Image = noContainerBitmapOut;
            labWeightOut.Image = withContainerBitmapIn;
            
            weightOut = txtWeightIn;
            weightIn = txtWeightOut;
            btnTareWeight.Enabled = _viewModel.WeightInEnabled;
          }
          else
          {
            labWeightIn.Text = string.Empty;
            labWeightOut.Text = string.Empty;
            labWeightIn.Image = null;
            labWeightOut.Image = null;
          }

          labCombinedNetWeight.Text = viewModel.FormatWeightText(ticket.WeightNetCombined);

          // Same index the limit list uses: -1 for combined, 1 for a trailer ticket, 0 for the
          // truck.
          int currentTrailer;
          if (viewModel.SplitTruckTrailerWeight == SplitWeightType.Combined)
          {
            currentTrailer = -1;
          }
          else
          {
            currentTrailer = weighingTicket.IsTrailerTicket ? 1 : 0;
          }

          var validTrailerLimits = viewModel.GetTrailerGrossWeightLimitInfo();

          // An exceeded combined limit wins over the per-part limit, so the warning form shows the
          // combined details whenever the combined limit is broken.
          var combinedExceededLimit = validTrailerLimits.Find(x => x.IsCombined && x.ShouldCheck && x.Exceeded);
          if (combinedExceededLimit != null)
          {
            _exceededWeightLimit = combinedExceededLimit;
          }
          else
          {
            _exceededWeightLimit = validTrailerLimits.Find(x => x.TrailerIndex == currentTrailer);
          }

          if (weightIn == null)
          {
            labMaxWeight.Visible = false;
          }
          else
          {
            var limit = validTrailerLimits.Find(x => x.TrailerIndex == currentTrailer);
            // A zero maximum leaves the text empty, which hides the label; the six leading spaces
            // keep the text clear of the left-aligned icon.
            var maxWeight = limit.MaxWeight;
            var exceededLimit = limit.ShouldCheck && limit.Exceeded;
            if (combinedExceededLimit != null)
            {
              exceededLimit = (combinedExceededLimit != null);
            }
            var maxWeightTooltip = exceededLimit ? _exceededWeightLimit.Detail : string.Empty;
            _showOverWeightWarningForm = exceededLimit;
            
            var labMaxWeightText = !maxWeight.IsZero ? $"Max: {maxWeight}" : string.Empty;
            // The label sits 1 pixel inside the gross box on each side, so a 25-pixel box gives a
            // 23-pixel label that leaves the border visible.
            const int offset = 1;
            labMaxWeight.Left = weightIn.Left + offset;
            labMaxWeight.Top = weightIn.Top + offset;
            labMaxWeight.Height = weightIn.Height - offset * 2;
            labMaxWeight.Text = "      " + labMaxWeightText;
            labMaxWeight.Visible = !string.IsNullOrEmpty(labMaxWeightText);
            toolTip2.SetToolTip(labMaxWeight, maxWeightTooltip);
            if (exceededLimit)
            {
              labMaxWeight.Image = Resources.CommonSmallWarn;
              labMaxWeight.ForeColor = Color.Firebrick;
              labMaxWeight.Cursor = Cursors.Hand;

              // Passes true only before the first show; after that an open form is just updated
              // and a closed one stays closed.
              ShowOrUpdateOverWeightWarningForm(!m_haveShownOverweightWarning);
            }
            else
            {
              labMaxWeight.Image = Resources.CommonSmallInfo;
              labMaxWeight.ForeColor = SystemColors.WindowText;
              labMaxWeight.Cursor = Cursors.Default;

              // Closing raises FormClosed, whose handler disposes the form and clears the
              // reference.
              HideOverWeightWarningForm();
            }
          }

          // The tare button is placed over the tare box, with text from the relevant tare
          // including container weight. A sub-ticket or an unknown service function hides it, and
          // so does a trailer ticket with no trailer.
          if (weightOut == null || weighingTicket.IsSubTicket)
          {
            btnTareWeight.Visible = false;
          }
          else
          {
            WeightData tareWithContainer = WeightData.Zero;

            if (weighingTicket.IsTrailerTicket)
            {
              btnTareWeight.Visible = _viewModel.Trailer != null;
              tareWithContainer = _viewModel.Trailer != null ? _viewModel.TrailerAndContainerTareWeight : WeightData.Zero;
            }
            else if (_viewModel.SplitTruckTrailerWeight == SplitWeightType.Combined)
            {
              btnTareWeight.Visible = true;
              tareWithContainer = _viewModel.TruckAndTrailerAndContainerTareWeight;
            }
            else
            {
              btnTareWeight.Visible = true;
              tareWithContainer = _viewModel.TruckAndContainerTareWeight;
            }

            // With no stored tare the button offers "Modify"; otherwise it shows the tare
            // converted to tonnes.
            if (tareWithContainer.IsZero)
            {
              btnTareWeight.Text = "Modify";
            }
            else
            {
              btnTareWeight.Text = WeightData.GetStandardWeightText(tareWithContainer.ConvertTo(UnitOfMessure.t), true);
            }

            btnTareWeight.Location = new Point(weightOut.Location.X, weightOut.Location.Y);
            btnTareWeight.Height = weightOut.Height;
          }

          txtWeightIn.Text = _viewModel.WeightInText;
          // The asterisk next to a weight marks it as typed in by hand rather than read from a
          // scale.
          labWeightInManual.Visible = weighingTicket.WeightInSource == TicketWeightSource.ManualInput;
          txtWeightOut.Text = _viewModel.WeightOutText;
          labWeightOutManual.Visible = weighingTicket.WeightOutSource == TicketWeightSource.ManualInput;
          labNetWeight.Text = _viewModel.WeightNetText;

          var booking = _viewModel.LinkedBooking;
          labSchWeight.Image = null;
          toolTip1.SetToolTip(labSchWeight, null);
          // The scheduled-weight row needs both a linked booking and the session setting. The
          // warning check runs only when a tolerance text exists, and it compares the combined net
          // weight against the schedule.
          if (booking != null && viewModel.Session.ScheduledWeightEnabled)
          {
            labSchWeightTitle.Visible = true;
            labSchWeight.Visible = true;
            labTolerance.Visible = true;
            if (booking.ScheduledWeightIsValid)
            {
              labSchWeight.Text = WeightData.GetStandardWeightText(booking.ScheduledWeight, true);
              labTolerance.Text = Booking.GetScheduledWeightToleranceText(booking.ScheduledWeightTolerance);
              if (!string.IsNullOrEmpty(labTolerance.Text))
              {
                var sw = string.Empty;
                if (Booking.GetScheduledWeightWarning(ticket.WeightNetCombined, booking.ScheduledWeight,
                                                      booking.ScheduledWeightTolerance, out sw))
                {
                  labSchWeight.Image = Resources.CommonSmallWarn;
                  toolTip1.SetToolTip(labSchWeight, sw);
                }
              }
            }
            else
            {
              labSchWeight.Text = "N/A";
              labTolerance.Text = string.Empty;
            }
          }
          else
          {
            labSchWeightTitle.Visible = false;
            labSchWeight.Visible = false;
            labTolerance.Visible = false;
          }
        }

        /// <summary>
        /// With no form open and forceShow false it does nothing; otherwise it creates the form
        /// owned by this control, then hands over the current exceeded limit and repaints.
        /// </summary>
        private void ShowOrUpdateOverWeightWarningForm(bool forceShow = true)
        {
          if (m_overweightWarningForm == null)
          {
            if (!forceShow)
            {
              return;
            }

            m_overweightWarningForm = new OverweightWarningForm();
            m_overweightWarningForm.FormClosed += OverweightWarningForm_FormClosed;
            m_overweightWarningForm.ViewModel = this.ViewModel;

            m_overweightWarningForm.ExceededLimit = _exceededWeightLimit;
            m_overweightWarningForm.Show(this);
          }

          // An open form follows the limit exceeded now (e.g. the combined limit after the truck's).
          m_overweightWarningForm.ExceededLimit = _exceededWeightLimit;
          m_overweightWarningForm.Refresh();
          m_haveShownOverweightWarning = true;
        }

        private void HideOverWeightWarningForm()
        {
          if (m_overweightWarningForm != null)
          {
            m_overweightWarningForm.Close();
          }
        }

        /// <summary>
        /// The form is disposed and forgotten here, so the next show builds a new one.
        /// </summary>
        private void OverweightWarningForm_FormClosed(object sender, FormClosedEventArgs e)
        {
          m_overweightWarningForm.Dispose();
          m_overweightWarningForm = null;
        }

        private void btnUpdateWeightIn_Click(object sender, EventArgs e)
        {
          ViewModel.UpdateWeightInUsingSelectedScale();
        }

        private void btnUpdateWeightOut_Click(object sender, EventArgs e)
        {
          ViewModel.UpdateWeightOutUsingSelectedScale();
        }

        /// <summary>
        /// The entry form's right edge lines up with the button's right edge, 2 pixels below it: a
        /// 31-pixel button and a 200-pixel form give an x offset of 31 - 200 = -169. The current
        /// weight is preloaded in the ticket's billing unit.
        /// </summary>
        private void btnModifyWeightIn_Click(object sender, EventArgs e)
        {
          var button = (Button) sender;

          var inputForm = new ManualWeightInputForm();

          inputForm.StartPosition = FormStartPosition.Manual;
          inputForm.Location = button.PointToScreen(new Point(button.Width - inputForm.Width, button.Height + 2));
          inputForm.Weight = this.ViewModel.WeighingTicket.WeightIn.ConvertTo(this.ViewModel.Ticket.GetBillingUnitForWeight());
          if (inputForm.ShowDialog(this) == DialogResult.OK)
          {
            this.ViewModel.UseManualWeightIn(inputForm.Weight);
          }
          // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
          inputForm.Dispose();
        }

        private void btnModifyWeightOut_Click(object sender, EventArgs e)
        {
          var button = (Button) sender;
          
          var inputForm = new ManualWeightInputForm();

          inputForm.StartPosition = FormStartPosition.Manual;
          inputForm.Location = button.PointToScreen(new Point(button.Width - inputForm.Width, button.Height + 2));
          inputForm.Weight = this.ViewModel.WeighingTicket.WeightOut.ConvertTo(this.ViewModel.Ticket.GetBillingUnitForWeight());
          if (inputForm.ShowDialog(this) == DialogResult.OK)
          {
            this.ViewModel.UseManualWeightOut(inputForm.Weight);
          }
          inputForm.Dispose();
        }

        /// <summary>
        /// The tare is applied on OK, and also when the form reports an updated tare even though
        /// the dialog was not confirmed; NoContainer says whether to leave out container weight.
        /// </summary>
        private void btnTareWeight_Click(object sender, EventArgs e)
        {
          var button = (Button) sender;
            
          var inputForm = new TareWeightForm();
          inputForm.StartPosition = FormStartPosition.Manual;
          inputForm.Location = button.PointToScreen(new Point(button.Width - inputForm.Width, button.Height + 2));
          inputForm.ViewModel = this.ViewModel;
          if (inputForm.ShowDialog(this) == DialogResult.OK || inputForm.TareWeightUpdated)
          {
            _viewModel.UseTruckTareWeight(inputForm.NoContainer);
          }
          inputForm.Dispose();
        }

        /// <summary>
        /// The tab selection affects both the weights and the validation view, so both are
        /// refreshed.
        /// </summary>
        private void OnSelectedTrailerChanged()
        {
          RefreshWeight();
          ViewModel_ValidationResultChanged(null, null);
        }

        /// <summary>
        /// Index 0 is the truck and 1 the trailer, the same indices the limit and validation
        /// prefixes use.
        /// </summary>
        private void labTruckWeight_Click(object sender, EventArgs e)
        {
          ViewModel.SelectedTrailer = 0;
          OnSelectedTrailerChanged();
        }

        private void labTrailerWeight_Click(object sender, EventArgs e)
        {
          ViewModel.SelectedTrailer = 1;
          OnSelectedTrailerChanged();
        }

        /// <summary>
        /// The label reopens the warning form only while the last refresh found an exceeded limit.
        /// </summary>
        private void labMaxWeight_Click(object sender, EventArgs e)
        {
          if (_showOverWeightWarningForm)
          {
            ShowOrUpdateOverWeightWarningForm();
          }
        }
    }

  }
