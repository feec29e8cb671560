/*
 * Computes a vehicle's tare as the gross scale reading minus the container tare, and saves it
 * through the view model as either the truck's or the trailer's tare. OnLoad subscribes to the
 * selected scale and seeds the values. After that, every change, whether a live weight event or a
 * manual entry, goes through UpdateView, which recomputes the difference and enables Save only
 * when all three values are non-negative. ViewModel must be set before the form loads, because
 * OnLoad and Dispose both dereference it. Saving runs asynchronously with the controls locked, and
 * a failure shows a message and leaves the dialog open.
 */
using GenLib;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.Model;
using WeighbridgeModule.Utils;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    public class UpdateTruckTareWeightForm : Form
    {
        private readonly FormLogger m_formLogger = new FormLogger("UpdateTruckTareWeightForm");

        private UnitOfMessure _uom;
        /// <summary>
        /// _total is the gross figure, either live or typed in, and _containerTare is subtracted
        /// from it. _truckTare is derived only in UpdateView and is the value Save stores.
        /// </summary>
        private WeightData _total;
        private WeightData _containerTare;
        private WeightData _truckTare;
        private bool _saving;

        internal TicketViewModel ViewModel { get; set; }

        /// <summary>
        /// Read once in OnLoad, so it has to be set before the form is shown; when true, the
        /// container tare starts at zero.
        /// </summary>
        public bool NoContainer { get; set; }

        public UpdateTruckTareWeightForm()
        {
            InitializeComponent();

            m_formLogger.AttachFormLifeCycleLogging(this);
            m_formLogger.AttachButtonLogging(this);
        }

        /// <summary>
        /// Removes every handler this form attached to the selected scale, so the scale no longer
        /// calls back into a disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribe event.
            if (ViewModel.SelectedScale != null)
                EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(ViewModel.SelectedScale, this);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var vm = ViewModel;

            var ticket = vm.WeighingTicket;
            // This unit is used only to convert the values handed to the manual input dialogs.
            _uom = vm.Ticket.GetBillingUnitForWeight();

            var scale = vm.SelectedScale;
            if (scale != null)
            {
                scale.WeightUpdated += Scale_WeightUpdated;
                // Seeds the gross value from the latest reading so the labels show a figure before
                // the next weight event arrives.
                _total = scale.LatestWeight.Weight;
            }

            _containerTare = NoContainer ? WeightData.Zero : vm.ContainerTareWeight;

            labelTruck.Text = ticket.IsTrailerTicket ? "Trailer" : "Truck";
            labelTruckText.Text = ticket.IsTrailerTicket ? vm.Truck.TrailerId : vm.Truck.TruckNumber;
            labelContainerType.Text = vm.Ticket.ContainerType;


            UpdateView();
        }

        /// <summary>
        /// Returns false only for negative amounts; a zero weight is shown and counts as valid.
        /// </summary>
        private bool UpdateWeightLable(Label lab, WeightData weight)
        {
            if (weight.Amount < 0)
            {
                lab.Text = "INVALID";
                lab.ForeColor = Color.Firebrick;
                return false;
            }
            else
            {
                lab.Text = ViewModel.FormatWeightText(weight);
                lab.ForeColor = Color.Black;
                return true;
            }
        }

        private void UpdateView()
        {
            // Uses non-short-circuit &= so every label is refreshed even after one fails. Example:
            // 10,800 minus 600 gives 10,200 and Save is enabled; 10,800 minus 11,000 gives -200,
            // the tare label shows INVALID, and Save is disabled.
            bool valid = true;

            valid &= UpdateWeightLable(labelTotal, _total);
            valid &= UpdateWeightLable(labelContainerTare, _containerTare);

            _truckTare = _total - _containerTare;
            valid &= UpdateWeightLable(labelTruckTare, _truckTare);

            btnSave.Enabled = valid && !_saving;
        }

        private void Scale_WeightUpdated(object sender, WeightUpdatedEventArgs e)
        {
            // Stored before any marshaling, so the latest reading is kept even if the UI refresh
            // runs later on the UI thread.
            _total = e.Weight;

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(UpdateView));
            }
            else
            {
                UpdateView();
            }
        }

        private void ShowFormUnderButton(object sender, Form form)
        {
            var button = (Button)sender;
            form.StartPosition = FormStartPosition.Manual;
            // Right-aligns the dialog with the button's right edge, 2 pixels below it. Example: a
            // 31-wide button and a 200-wide form give an x offset of -169.
            form.Location = button.PointToScreen(new Point(button.Width - form.Width, button.Height + 2));
        }

        private void btnModifyTotal_Click(object sender, EventArgs e)
        {
            var form = new ManualWeightInputForm();
            form.Weight = _total.ConvertTo(_uom);
            ShowFormUnderButton(sender, form);

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // A manual total lasts only until the scale raises its next weight event, because
                // Scale_WeightUpdated overwrites _total.
                _total = form.Weight;
                UpdateView();
            }
            form.Dispose();
        }

        private void btnModifyContainer_Click(object sender, EventArgs e)
        {
            var form = new ManualWeightInputForm();
            form.Weight = _containerTare.ConvertTo(_uom);
            ShowFormUnderButton(sender, form);

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                _containerTare = form.Weight;
                UpdateView();
            }
            form.Dispose();
        }

        private async void btnSave_Click(object sender, EventArgs e)
        {
            // Locks every button so the values cannot change while the save is in progress, then
            // restores them once Save returns.
            wheelSaving.Show();
            labelStatus.Show();
            btnModifyContainer.Enabled = false;
            btnModifyTotal.Enabled = false;
            _saving = true;
            btnSave.Enabled = false;
            btnCancel.Enabled = false;

            var error = await Save();

            wheelSaving.Hide();
            labelStatus.Hide();
            btnModifyContainer.Enabled = true;
            btnModifyTotal.Enabled = true;
            _saving = false;
            UpdateView();
            btnCancel.Enabled = true;

            if (!string.IsNullOrEmpty(error))
            {
                m_formLogger.ShowMessageBox(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }

        }

        /// <summary>
        /// Returns null on success, or a message built from any exception; the ticket's trailer
        /// flag chooses which tare is saved.
        /// </summary>
        private async Task<string> Save()
        {
            try
            {
                if (this.ViewModel.WeighingTicket.IsTrailerTicket)
                {
                    await this.ViewModel.SaveTrailerTareWeight(_truckTare);
                }
                else
                {
                    await this.ViewModel.SaveTruckTareWeight(_truckTare);
                }
            }
            catch (Exception ex)
            {
                return string.Format("Error occured when saving truck \"{0}\": {1}", this.ViewModel.Truck.TruckNumber, ex.Message);
            }

            return null;
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(UpdateTruckTareWeightForm));
            this.btnCancel = new Button();
            this.btnSave = new Button();
            this.label3 = new Label();
            this.labelContainerType = new Label();
            this.labelTruckText = new Label();
            this.labelTruck = new Label();
            this.label8 = new Label();
            this.btnModifyContainer = new Button();
            this.btnModifyTotal = new Button();
            this.labelTotal = new Label();
            this.labelContainerTare = new Label();
            this.labelTruckTare = new Label();
            this.labelStatus = new Label();
            this.wheelSaving = new PictureBox();
            ((ISupportInitialize)(this.wheelSaving)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new Point(355, 150);
            this.btnCancel.Margin = new Padding(1);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(73, 30);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSave.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.Location = new Point(248, 150);
            this.btnSave.Margin = new Padding(1);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(105, 30);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "&Save";
            this.btnSave.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = Color.FromArgb(64, 64, 64);
            this.label3.Location = new Point(12, 47);
            this.label3.Margin = new Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(87, 20);
            this.label3.TabIndex = 5;
            this.label3.Text = "Container";
            // 
            // labelContainerType
            // 
            this.labelContainerType.AutoSize = true;
            this.labelContainerType.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelContainerType.Location = new Point(14, 67);
            this.labelContainerType.Margin = new Padding(2, 0, 2, 0);
            this.labelContainerType.Name = "labContainerType";
            this.labelContainerType.Size = new Size(33, 16);
            this.labelContainerType.TabIndex = 12;
            this.labelContainerType.Text = "15M";
            // 
            // labelTruckText
            // 
            this.labelTruckText.AutoSize = true;
            this.labelTruckText.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelTruckText.Location = new Point(15, 112);
            this.labelTruckText.Margin = new Padding(2, 0, 2, 0);
            this.labelTruckText.Name = "labTruckNum";
            this.labelTruckText.Size = new Size(56, 16);
            this.labelTruckText.TabIndex = 14;
            this.labelTruckText.Text = "ABC123";
            // 
            // labelTruck
            // 
            this.labelTruck.AutoSize = true;
            this.labelTruck.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelTruck.ForeColor = Color.FromArgb(64, 64, 64);
            this.labelTruck.Location = new Point(13, 92);
            this.labelTruck.Margin = new Padding(2, 0, 2, 0);
            this.labelTruck.Name = "label7";
            this.labelTruck.Size = new Size(53, 20);
            this.labelTruck.TabIndex = 13;
            this.labelTruck.Text = "Truck";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = Color.FromArgb(64, 64, 64);
            this.label8.Location = new Point(12, 20);
            this.label8.Margin = new Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(131, 20);
            this.label8.TabIndex = 15;
            this.label8.Text = "Scale Reading:";
            // 
            // btnModifyContainer
            // 
            this.btnModifyContainer.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnModifyContainer.Image = ((Image)(resources.GetObject("btnModifyContainer.Image")));
            this.btnModifyContainer.Location = new Point(398, 55);
            this.btnModifyContainer.Margin = new Padding(2);
            this.btnModifyContainer.Name = "btnModifyContainer";
            this.btnModifyContainer.Size = new Size(31, 26);
            this.btnModifyContainer.TabIndex = 70;
            this.btnModifyContainer.TextAlign = ContentAlignment.MiddleRight;
            this.btnModifyContainer.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnModifyContainer.UseVisualStyleBackColor = true;
            this.btnModifyContainer.Click += new EventHandler(this.btnModifyContainer_Click);
            // 
            // btnModifyTotal
            // 
            this.btnModifyTotal.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnModifyTotal.Image = ((Image)(resources.GetObject("btnModifyTotal.Image")));
            this.btnModifyTotal.Location = new Point(398, 14);
            this.btnModifyTotal.Margin = new Padding(2);
            this.btnModifyTotal.Name = "btnModifyTotal";
            this.btnModifyTotal.Size = new Size(31, 26);
            this.btnModifyTotal.TabIndex = 69;
            this.btnModifyTotal.TextAlign = ContentAlignment.MiddleRight;
            this.btnModifyTotal.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnModifyTotal.UseVisualStyleBackColor = true;
            this.btnModifyTotal.Click += new EventHandler(this.btnModifyTotal_Click);
            // 
            // labelTotal
            // 
            this.labelTotal.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelTotal.Font = new Font("Consolas", 14.25F, FontStyle.Bold);
            this.labelTotal.Location = new Point(199, 10);
            this.labelTotal.Margin = new Padding(2, 0, 2, 0);
            this.labelTotal.Name = "labTotal";
            this.labelTotal.Size = new Size(195, 37);
            this.labelTotal.TabIndex = 15;
            this.labelTotal.Text = "10,800 kg";
            this.labelTotal.TextAlign = ContentAlignment.MiddleRight;
            // 
            // labelContainerTare
            // 
            this.labelContainerTare.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelContainerTare.Font = new Font("Consolas", 14.25F, FontStyle.Bold);
            this.labelContainerTare.Location = new Point(199, 47);
            this.labelContainerTare.Margin = new Padding(2, 0, 2, 0);
            this.labelContainerTare.Name = "labContainerTare";
            this.labelContainerTare.Size = new Size(195, 36);
            this.labelContainerTare.TabIndex = 72;
            this.labelContainerTare.Text = "- 600 kg";
            this.labelContainerTare.TextAlign = ContentAlignment.MiddleRight;
            // 
            // labelTruckTare
            // 
            this.labelTruckTare.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelTruckTare.BorderStyle = BorderStyle.FixedSingle;
            this.labelTruckTare.Font = new Font("Consolas", 14.25F, FontStyle.Bold);
            this.labelTruckTare.Location = new Point(199, 92);
            this.labelTruckTare.Margin = new Padding(2, 0, 2, 0);
            this.labelTruckTare.Name = "labTruckTare";
            this.labelTruckTare.Size = new Size(195, 36);
            this.labelTruckTare.TabIndex = 73;
            this.labelTruckTare.Text = "= 10,200 kg";
            this.labelTruckTare.TextAlign = ContentAlignment.MiddleRight;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new Point(39, 159);
            this.labelStatus.Margin = new Padding(2, 0, 2, 0);
            this.labelStatus.Name = "labStatus";
            this.labelStatus.Size = new Size(59, 16);
            this.labelStatus.TabIndex = 74;
            this.labelStatus.Text = "Saving...";
            this.labelStatus.Visible = false;
            // 
            // wheelSaving
            // 
            this.wheelSaving.Image = Properties.Resources.Loading;
            this.wheelSaving.Location = new Point(11, 155);
            this.wheelSaving.Margin = new Padding(2);
            this.wheelSaving.Name = "wheelSaving";
            this.wheelSaving.Size = new Size(24, 24);
            this.wheelSaving.SizeMode = PictureBoxSizeMode.CenterImage;
            this.wheelSaving.TabIndex = 75;
            this.wheelSaving.TabStop = false;
            this.wheelSaving.Visible = false;
            // 
            // UpdateTruckTareWeightForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(438, 190);
            this.Controls.Add(this.wheelSaving);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelTruckTare);
            this.Controls.Add(this.labelContainerTare);
            this.Controls.Add(this.btnModifyContainer);
            this.Controls.Add(this.btnModifyTotal);
            this.Controls.Add(this.labelTotal);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.labelTruckText);
            this.Controls.Add(this.labelTruck);
            this.Controls.Add(this.labelContainerType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateTruckTareWeightForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Modify Truck's Tare Weight";
            ((ISupportInitialize)(this.wheelSaving)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button btnCancel;
        private Button btnSave;
        private Label label3;
        private Label label8;
        private Label labelContainerType;
        private Label labelTruck;
        private Label labelTruckText;
        private Button btnModifyContainer;
        private Button btnModifyTotal;
        private Label labelTotal;
        private Label labelContainerTare;
        private Label labelTruckTare;
        private Label labelStatus;
        private PictureBox wheelSaving;
        private IContainer components;
    }
}
