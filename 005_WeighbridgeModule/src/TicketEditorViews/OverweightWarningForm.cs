/*
 * Shows a warning for a weighing ticket whose gross weight broke a limit, fills an
 * ExtDriverOffence from the ExceededLimit and the view model's truck, and shows the driver's past
 * offences per level. Callers must set ViewModel and ExceededLimit before the form loads. OnLoad
 * copies the ticket's driver id into Offence, draws once, then clicks Refresh to fetch the driver
 * off the UI thread. Refresh redraws every label from Offence, and each later change calls it
 * again: a driver load, a pick from Edit Driver. Print previews a docket and attaches it to the
 * ticket, and Ok writes the driver id back.
 */
using GenLib.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeighbridgeModule.ExtDriverViews;
using WeighbridgeModule.JasperPrinting;
using WeighbridgeModule.Model;
using WeighbridgeModule.Properties;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule.TicketEditorViews
{
    public class OverweightWarningForm : Form
    {
        
        /// <summary>
        /// Tag passed to every Logger call made by PrintDocket.
        /// </summary>
        private static readonly string LogSource = "OverweightWarningForm";
        /// <summary>
        /// Shows the error message boxes raised through ShowErrorMessage.
        /// </summary>
        Utils.FormLogger m_formLogger = new Utils.FormLogger(string.Empty);

        // ======================================================= Member Methods

        public OverweightWarningForm()
        {
            // Controls must exist before the saved location and size are applied to them; Offence
            // starts empty and gets its DriverId in OnLoad.
            InitializeComponent();
            Shared.RestoreFormLocationAndSize(this);
            Offence = new ExtDriverOffence();
        }

        /// <summary>
        /// Must be set before the form loads, because OnLoad, Refresh and Session all dereference
        /// it.
        /// </summary>
        internal TicketViewModel ViewModel { get; set; }

        private Session Session => ViewModel.Session;

        public ExtDriverOffence Offence { get; set; }

        /// <summary>
        /// The limit that was exceeded; while it is null, Refresh returns before touching any
        /// label.
        /// </summary>
        public GrossWeightLimitInfo ExceededLimit { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Utils.FormTranslator.Translate(this, null);

            // The id is set before the first Refresh so the ID label and the Refresh button's
            // state match the ticket; the driver details arrive later, when the clicked refresh
            // finishes and calls Refresh again.
            Offence.DriverId = ViewModel.Ticket.ExtDriverId;
            Refresh();
            
            // LoadDriverInfo returns at once when the id is zero or less, so a ticket without a
            // driver triggers no lookup.
            btnRefresh.PerformClick();  // reload driver
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Shared.SaveFormLocationAndSize(this);
        }

        public override void Refresh()
        {
            base.Refresh();

            ExtDriverOffence offence = Offence;
            var ticket = ViewModel.WeighingTicket;
            Truck truck = ViewModel.Truck;
            var trailer = ViewModel.Trailer;
            GrossWeightLimitInfo exceededLimit = ExceededLimit;
            // Without a limit there is nothing to show, so the designer's texts stay as they are.
            if (exceededLimit == null)
            {
                Debugger.Break();
                return;
            }

            // A combined limit wins; otherwise TrailerIndex 0 names the truck and any other index
            // a trailer.
            if (exceededLimit.IsCombined)
            {
                labMessage.Text = "Truck & trailer's combined gross weight exceeds the limit";
            }
            else
            {
                labMessage.Text = exceededLimit.TrailerIndex == 0 ? "Truck's gross weight exceeds the limit" : "Trailer's gross weight exceeds the limit";
            }

            offence.TruckNum = truck.TruckNumber;
            offence.TrailerID = truck.TrailerId;
            // Overweight and Percent read below are taken from offence after these two values are
            // set.
            offence.Weight = exceededLimit.GrossWeight;
            offence.MaxWeight = exceededLimit.MaxWeight;
            // A combined limit counts as Mixed. Otherwise TrailerIndex 0 means the truck itself,
            // and any other index means a trailer.
            offence.OverweightType = exceededLimit.IsCombined ? OverweightType.Mixed : exceededLimit.TrailerIndex <= 0 ? OverweightType.Truck : OverweightType.Trailer;

            labDateTime.Text = $"{offence.Time.ToShortDateString()} {offence.Time.ToString("HH:mm:ss")}";
            labTruckNum.Text = offence.TruckNum; 
            
            Shared.SetLabelText(labTrailerID, offence.TrailerID, "N/A");

            labWeight.Text = GenLib.Periphery.Scale.WeightData.GetStandardWeightText(offence.Weight, true);
            // The limit and the excess are converted to the measured weight's unit so all three
            // labels share one unit.
            labMaxWeight.Text = GenLib.Periphery.Scale.WeightData.GetStandardWeightText(offence.MaxWeight.ConvertTo(offence.Weight.Unit), true);
            labOverWeight.Text = "+ " + GenLib.Periphery.Scale.WeightData.GetStandardWeightText(offence.Overweight.ConvertTo(offence.Weight.Unit), true);
            // The "P" format multiplies by 100, so a Percent of 0.1 shows as about "(10.00 %)",
            // with the exact spacing set by the culture.
            labPercent.Text = $"({offence.Percent.ToString("P")})";

            // Zero or less means no driver; Ok stores -1 in that case.
            if (offence.DriverId <= 0) {
                Shared.SetStyledLabel(labDriverID, "NOT SPECIFIED", LabelStyle.Warning);
            } else {
                Shared.SetStyledLabel(labDriverID, Offence.DriverId.ToString(), LabelStyle.Normal);
            }

            // Every level starts at -1 so its label shows N/A when there is no driver or no
            // induction; only the first three entries are read, so OffencesByLevel needs at least
            // three.
            int[] offences = Enumerable.Repeat(-1, 5).ToArray();
            Label[] labels;
            if (offence.Driver != null)
            {
                labDriverName.Text = offence.Driver.FullName;
                labCompany.Text = offence.Driver.Company;
                ExtDriverInduction induction = offence.Driver.LatestInduction;
                if (induction != null)
                {
                    offences = induction.OffencesByLevel;
                }
            }
            else
            {   // Driver Info Loaded or N/A
                labDriverName.Text = string.Empty;
                labCompany.Text = string.Empty;
            }

            labels = new [] { labOffenceLv1, labOffenceLv2, labOffenceLv3 };
            for (int i = 0; i < labels.Length; ++i)
            {
                // Level i's count is compared with the i-th entry of MaxAllowed.
                RefreshOffense(labels[i], offences[i], ExtDriverOffence.MaxOffenceAllowed[i]);
            }

            // Only a level of 0, 1 or 2 highlights its label in pink; any other value leaves all
            // three at the form's colour.
            int level = offence.GetOffenceLevel();
            labels = new[] { labLevel1, labLevel2, labLevel3 };
            for (int i = 0; i<labels.Length; ++i)
            {
                labels[i].BackColor = level == i ? Color.Pink : BackColor;
            }

            if (offence.Driver == null)
            {
                Shared.SetStyledLabel(labDriverStatus, "N/A", LabelStyle.NotImportant);
            }
            else if (offence.Driver.Status == ExtDriverStatus.Banned)
            {
                Shared.SetStyledLabel(labDriverStatus, "Banned", LabelStyle.Fatal);
            }
            else if (offence.Driver.Status == ExtDriverStatus.Suspended)
            {
                Shared.SetStyledLabel(labDriverStatus, "Suspended", LabelStyle.Error);
            }
            else
            {
                Shared.SetStyledLabel(labDriverStatus, "Normal", LabelStyle.Normal);
            }
            
            // Reloading needs an id and printing needs a loaded driver.
            btnRefresh.Enabled = offence.DriverId > 0;
            btnPrint.Enabled = offence.Driver != null;
        }

        /// <summary>
        /// The order of the checks matters: with max 2, a count of 2 gives Fatal "2 of 2" before
        /// the count above zero check can give Error; 1 of 3 gives Error, 0 of 3 NotImportant, and
        /// -1 gives "N/A".
        /// </summary>
        private void RefreshOffense(Label label, int count, int maxCount)
        {
            string text = $"{count} of {maxCount}";

            if (count < 0)
            {
                Shared.SetStyledLabel(label, "N/A", LabelStyle.NotImportant);
            }
            else if (count >= maxCount)
            {   // Reached maximum
                Shared.SetStyledLabel(label, text, LabelStyle.Fatal);
            }
            else if (count > 0)
            {   // We have records
                Shared.SetStyledLabel(label, text, LabelStyle.Error);
            }
            else
            {
                Shared.SetStyledLabel(label, text, LabelStyle.NotImportant);
            }
        }
        
        private void btnEditDriver_Click(object sender, EventArgs e)
        {
            using (DriverSearchForm dlg = new DriverSearchForm())
            {
                dlg.Session = Session;
                dlg.ShowSkipButton = false;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Both fields are set so Refresh sees a matching driver and id without another
                    // service call.
                    Offence.Driver = dlg.SelectedDriver;
                    Offence.DriverId = dlg.SelectedDriver.Id;
                    Refresh();
                }
            }
        }


        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Always previews; the result of PrintDocket is ignored here.
            PrintDocket(true, ViewModel.SelectedScalePrinter);
        }

        /// <summary>
        /// Three states: loading, an error shown in the status view, or the view hidden when
        /// neither applies.
        /// </summary>
        private void SetLoadingStatus(bool loading, string error = null)
        {
            if (loading)
            {
                statusView.SetStatus(GenLib.UI.CommonStatusView.CommonStatus.Loading, "Loading driver info...");
                statusView.Show();
            }
            else if(!string.IsNullOrEmpty(error))
            {
                statusView.SetStatus(GenLib.UI.CommonStatusView.CommonStatus.Error, error);
                statusView.Show();
            }
            else
            {
                statusView.Hide();
            }
        }
        
        private void ShowErrorMessage(string error)
        {
            m_formLogger.ShowMessageBox(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }
        
        /// <summary>
        /// Returns false on any error or on a cancelled preview; the ticket gets the attachment
        /// only after the preview is accepted or the printer accepts the file.
        /// </summary>
        private bool PrintDocket(bool showPreview, string printerName)
        {
            Logger.Info(LogSource, $"Printing... (Printer={printerName}, Preview={showPreview})");
            string message = ViewModel.GeneratePrintDocketForOverweightNotice(Offence, out string fullFilename, out string printFilename);
            // No print file means nothing was generated: with a preview the message is shown as an
            // error, and without one the call counts as success.
            if (string.IsNullOrWhiteSpace(printFilename))
            {
                if (showPreview)
                {
                    ShowErrorMessage(message);
                    return false;
                }
                return true;
            }

            // A file with a message still counts as a failed generation.
            if (!string.IsNullOrEmpty(message))
            {   // Failed to generate report
                Logger.Error(LogSource, message);
                ShowErrorMessage(message);
                return false;
            }
            
            if (showPreview)
            {   // Show report BEFORE saving to ticket so that we don't save arbitrary report
                Logger.Info(LogSource, "Showing print preview.");
                using (PdfReviewForm pdfview = new PdfReviewForm())
                {
                    pdfview.PdfFilename = fullFilename;
                    if (pdfview.ShowDialog(this) == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            else
            {   // Printing...
                // Print returns an error text, and an empty result means success.
                message = DocketPrinter.Print(fullFilename, printerName);
                if (!string.IsNullOrEmpty(message))
                {
                    ShowErrorMessage(message);
                    return false;
                }
            }

            // Save current state in ticket
            ViewModel.AddAttachmentToTicket(fullFilename, "Overweight warning", "Overweight warning");
            // Reached only after an accepted preview or a successful print.
            return true;
        }

        // -------------------------------------------------------- Event Handlers

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Driver, not DriverId, decides the saved value, so an id whose lookup failed is
            // stored as -1.
            ViewModel.Ticket.ExtDriverId = Offence.Driver == null ? -1 : Offence.Driver.Id;
            Close();
        }

        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            // Disabled while loading so clicks cannot start overlapping loads, then enabled again
            // regardless of the state Refresh set.
            btnRefresh.Enabled = false;
            await LoadDriverInfo();
            btnRefresh.Enabled = true;
        }

        private async Task LoadDriverInfo()
        {
            // The id is read before any await, so the lookup uses the value current at the click.
            int driverId = Offence.DriverId;
            if (driverId <= 0) 
            {
                return;
            }

            try
            {
                SetLoadingStatus(true, null);
                // The service call runs on a pool thread, and the await resumes on the UI thread,
                // where the labels can be updated.
                var driver = await Task.Run(() => ViewModel.Session.Service.GetExtDriver(driverId));
                if (driver != null)
                {
                    SetLoadingStatus(false, null);

                    Offence.Driver = driver;
                    Offence.DriverId = driver.Id;
                    Refresh();
                    return;
                }
                // A null result is shown as "not found" in the status view, and Offence is left
                // unchanged.
                SetLoadingStatus(false, $"Couldn't find driver with ID \"{driverId}\"");
            }
            catch(Exception e)
            {
                // Failures go to the status view instead of escaping the async handler, and the
                // form stays usable.
                string error = $"Error: {e.Message}";
                SetLoadingStatus(false, error);
            }
        }
        
        private void label2_Click(object sender, EventArgs e)
        {

        }

        // -------------------------------------------------------- Designer

        private IContainer components = null;
        private Button btnPrint;
        private Label labMessage;
        private PictureBox pictureBox1;
        private Label label1;
        private Label labDateTime;
        private Label label2;
        private Label labTruckNum;
        private Label label5;
        private Label labDriverName;
        private Label labCompany;
        private Label label8;
        private Label label9;
        private Label labWeight;
        private Label label11;
        private Label labMaxWeight;
        private Label label13;
        private Label labOverWeight;
        private Label label15;
        private Button btnEditDriver;
        private Label labPercent;
        private Label labLevel1;
        private Label labOffenceLv1;
        private Label labLevel2;
        private Label labOffenceLv2;
        private Label labLevel3;
        private Label labOffenceLv3;
        private Label label4;
        private Label labDriverStatus;
        private Button btnSave;
        private Button btnRefresh;
        private Panel panel1;
        private Label label12;
        private Label labDriverID;
        private GenLib.UI.CommonStatusView statusView;
        private Label label3;
        private Label labTrailerID;

        /// <summary>
        /// Releases the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnSave carries DialogResult.OK, statusView starts hidden, and ControlBox is off, so the
        /// title bar has no close box.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnPrint = new Button();
            this.labMessage = new Label();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.labDateTime = new Label();
            this.label2 = new Label();
            this.labTruckNum = new Label();
            this.label5 = new Label();
            this.labDriverName = new Label();
            this.labCompany = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.labWeight = new Label();
            this.label11 = new Label();
            this.labMaxWeight = new Label();
            this.label13 = new Label();
            this.labOverWeight = new Label();
            this.label15 = new Label();
            this.btnEditDriver = new Button();
            this.labPercent = new Label();
            this.labLevel1 = new Label();
            this.labOffenceLv1 = new Label();
            this.labLevel2 = new Label();
            this.labOffenceLv2 = new Label();
            this.labLevel3 = new Label();
            this.labOffenceLv3 = new Label();
            this.label4 = new Label();
            this.labDriverStatus = new Label();
            this.btnSave = new Button();
            this.btnRefresh = new Button();
            this.panel1 = new Panel();
            this.label12 = new Label();
            this.labDriverID = new Label();
            this.statusView = new GenLib.UI.CommonStatusView();
            this.label3 = new Label();
            this.labTrailerID = new Label();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPrint
            // 
            this.btnPrint.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnPrint.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnPrint.Image = Resources.Print;
            this.btnPrint.Location = new Point(51, 508);
            this.btnPrint.Margin = new Padding(1);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(180, 30);
            this.btnPrint.TabIndex = 54;
            this.btnPrint.Text = "&Print";
            this.btnPrint.TextAlign = ContentAlignment.MiddleRight;
            this.btnPrint.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            // 
            // labMessage
            // 
            this.labMessage.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labMessage.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labMessage.Location = new Point(39, 3);
            this.labMessage.Margin = new Padding(6, 0, 6, 0);
            this.labMessage.Name = "labMessage";
            this.labMessage.Size = new Size(338, 43);
            this.labMessage.TabIndex = 55;
            this.labMessage.Text = "The weight exceeds the Legal Mass Limit of the truck";
            this.labMessage.TextAlign = ContentAlignment.MiddleLeft;
            this.labMessage.UseMnemonic = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.CommonWarn;
            this.pictureBox1.Location = new Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(27, 43);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 56;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(48, 472);
            this.label1.Margin = new Padding(6, 4, 6, 4);
            this.label1.Name = "label1";
            this.label1.Size = new Size(86, 16);
            this.label1.TabIndex = 57;
            this.label1.Text = "Date && Time:";
            // 
            // labDateTime
            // 
            this.labDateTime.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labDateTime.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labDateTime.Location = new Point(146, 472);
            this.labDateTime.Margin = new Padding(6, 4, 6, 4);
            this.labDateTime.Name = "labDateTime";
            this.labDateTime.Size = new Size(234, 16);
            this.labDateTime.TabIndex = 59;
            this.labDateTime.Text = "hh:mm:ss";
            this.labDateTime.TextAlign = ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(49, 424);
            this.label2.Margin = new Padding(6, 4, 6, 4);
            this.label2.Name = "label2";
            this.label2.Size = new Size(76, 16);
            this.label2.TabIndex = 57;
            this.label2.Text = "Truck Num:";
            this.label2.Click += new EventHandler(this.label2_Click);
            // 
            // labTruckNum
            // 
            this.labTruckNum.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labTruckNum.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labTruckNum.Location = new Point(137, 424);
            this.labTruckNum.Margin = new Padding(6, 4, 6, 4);
            this.labTruckNum.Name = "labTruckNum";
            this.labTruckNum.Size = new Size(244, 16);
            this.labTruckNum.TabIndex = 59;
            this.labTruckNum.Text = "N/A";
            this.labTruckNum.TextAlign = ContentAlignment.TopRight;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new Point(49, 225);
            this.label5.Margin = new Padding(6, 4, 6, 4);
            this.label5.Name = "label5";
            this.label5.Size = new Size(47, 16);
            this.label5.TabIndex = 57;
            this.label5.Text = "Driver:";
            // 
            // labDriverName
            // 
            this.labDriverName.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labDriverName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labDriverName.Location = new Point(190, 225);
            this.labDriverName.Margin = new Padding(6, 4, 6, 4);
            this.labDriverName.Name = "labDriverName";
            this.labDriverName.Size = new Size(191, 16);
            this.labDriverName.TabIndex = 59;
            this.labDriverName.Text = "hh:mm:ss";
            this.labDriverName.TextAlign = ContentAlignment.TopRight;
            // 
            // labCompany
            // 
            this.labCompany.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labCompany.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labCompany.Location = new Point(190, 249);
            this.labCompany.Margin = new Padding(6, 4, 6, 4);
            this.labCompany.Name = "labCompany";
            this.labCompany.Size = new Size(191, 16);
            this.labCompany.TabIndex = 59;
            this.labCompany.Text = "hh:mm:ss";
            this.labCompany.TextAlign = ContentAlignment.TopRight;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new Point(49, 249);
            this.label8.Margin = new Padding(6, 4, 6, 4);
            this.label8.Name = "label8";
            this.label8.Size = new Size(108, 16);
            this.label8.TabIndex = 57;
            this.label8.Text = "Driver Company:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new Point(48, 68);
            this.label9.Margin = new Padding(6, 4, 6, 4);
            this.label9.Name = "label9";
            this.label9.Size = new Size(53, 16);
            this.label9.TabIndex = 57;
            this.label9.Text = "Weight:";
            // 
            // labWeight
            // 
            this.labWeight.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labWeight.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labWeight.Location = new Point(140, 68);
            this.labWeight.Margin = new Padding(6, 4, 6, 4);
            this.labWeight.Name = "labWeight";
            this.labWeight.Size = new Size(241, 16);
            this.labWeight.TabIndex = 59;
            this.labWeight.Text = "hh:mm:ss";
            this.labWeight.TextAlign = ContentAlignment.TopRight;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new Point(48, 92);
            this.label11.Margin = new Padding(6, 4, 6, 4);
            this.label11.Name = "label11";
            this.label11.Size = new Size(111, 16);
            this.label11.TabIndex = 57;
            this.label11.Text = "Legal Mass Limit:";
            // 
            // labMaxWeight
            // 
            this.labMaxWeight.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labMaxWeight.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labMaxWeight.Location = new Point(171, 92);
            this.labMaxWeight.Margin = new Padding(6, 4, 6, 4);
            this.labMaxWeight.Name = "labMaxWeight";
            this.labMaxWeight.Size = new Size(210, 16);
            this.labMaxWeight.TabIndex = 59;
            this.labMaxWeight.Text = "hh:mm:ss";
            this.labMaxWeight.TextAlign = ContentAlignment.TopRight;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new Point(48, 116);
            this.label13.Margin = new Padding(6, 4, 6, 4);
            this.label13.Name = "label13";
            this.label13.Size = new Size(85, 16);
            this.label13.TabIndex = 57;
            this.label13.Text = "Over Weight:";
            // 
            // labOverWeight
            // 
            this.labOverWeight.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labOverWeight.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labOverWeight.ForeColor = Color.Firebrick;
            this.labOverWeight.Location = new Point(150, 116);
            this.labOverWeight.Margin = new Padding(6, 4, 6, 4);
            this.labOverWeight.Name = "labOverWeight";
            this.labOverWeight.Size = new Size(231, 16);
            this.labOverWeight.TabIndex = 59;
            this.labOverWeight.Text = "hh:mm:ss";
            this.labOverWeight.TextAlign = ContentAlignment.TopRight;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new Point(49, 273);
            this.label15.Margin = new Padding(6, 4, 6, 4);
            this.label15.Name = "label15";
            this.label15.Size = new Size(149, 16);
            this.label15.TabIndex = 57;
            this.label15.Text = "Current offence records:";
            // 
            // btnEditDriver
            // 
            this.btnEditDriver.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnEditDriver.Image = Resources.Edit;
            this.btnEditDriver.Location = new Point(52, 167);
            this.btnEditDriver.Margin = new Padding(1);
            this.btnEditDriver.Name = "btnEditDriver";
            this.btnEditDriver.Size = new Size(198, 30);
            this.btnEditDriver.TabIndex = 60;
            this.btnEditDriver.Text = "&Edit Driver";
            this.btnEditDriver.TextAlign = ContentAlignment.MiddleRight;
            this.btnEditDriver.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnEditDriver.UseVisualStyleBackColor = true;
            this.btnEditDriver.Click += new EventHandler(this.btnEditDriver_Click);
            // 
            // labPercent
            // 
            this.labPercent.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labPercent.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labPercent.ForeColor = Color.Firebrick;
            this.labPercent.Location = new Point(153, 140);
            this.labPercent.Margin = new Padding(6, 4, 6, 4);
            this.labPercent.Name = "labPercent";
            this.labPercent.Size = new Size(228, 16);
            this.labPercent.TabIndex = 61;
            this.labPercent.Text = "(10.00%)";
            this.labPercent.TextAlign = ContentAlignment.TopRight;
            // 
            // labLevel1
            // 
            this.labLevel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labLevel1.AutoEllipsis = true;
            this.labLevel1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labLevel1.ImageAlign = ContentAlignment.MiddleLeft;
            this.labLevel1.Location = new Point(91, 296);
            this.labLevel1.Margin = new Padding(6, 4, 6, 4);
            this.labLevel1.Name = "labLevel1";
            this.labLevel1.Size = new Size(204, 16);
            this.labLevel1.TabIndex = 57;
            this.labLevel1.Text = "Lv1: >100% and <=105% ";
            // 
            // labOffenceLv1
            // 
            this.labOffenceLv1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labOffenceLv1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labOffenceLv1.Location = new Point(307, 296);
            this.labOffenceLv1.Margin = new Padding(6, 4, 6, 4);
            this.labOffenceLv1.Name = "labOffenceLv1";
            this.labOffenceLv1.Size = new Size(74, 16);
            this.labOffenceLv1.TabIndex = 59;
            this.labOffenceLv1.Text = "1 of 3";
            this.labOffenceLv1.TextAlign = ContentAlignment.TopRight;
            // 
            // labLevel2
            // 
            this.labLevel2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labLevel2.AutoEllipsis = true;
            this.labLevel2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labLevel2.Location = new Point(91, 320);
            this.labLevel2.Margin = new Padding(6, 4, 6, 4);
            this.labLevel2.Name = "labLevel2";
            this.labLevel2.Size = new Size(204, 16);
            this.labLevel2.TabIndex = 57;
            this.labLevel2.Text = "Lv2:  >105% and <=120%";
            // 
            // labOffenceLv2
            // 
            this.labOffenceLv2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labOffenceLv2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labOffenceLv2.Location = new Point(307, 320);
            this.labOffenceLv2.Margin = new Padding(6, 4, 6, 4);
            this.labOffenceLv2.Name = "labOffenceLv2";
            this.labOffenceLv2.Size = new Size(74, 16);
            this.labOffenceLv2.TabIndex = 59;
            this.labOffenceLv2.Text = "0 of 2";
            this.labOffenceLv2.TextAlign = ContentAlignment.TopRight;
            // 
            // labLevel3
            // 
            this.labLevel3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labLevel3.AutoEllipsis = true;
            this.labLevel3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labLevel3.Location = new Point(91, 344);
            this.labLevel3.Margin = new Padding(6, 4, 6, 4);
            this.labLevel3.Name = "labLevel3";
            this.labLevel3.Size = new Size(204, 16);
            this.labLevel3.TabIndex = 57;
            this.labLevel3.Text = "Lv3:  >120%";
            // 
            // labOffenceLv3
            // 
            this.labOffenceLv3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labOffenceLv3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labOffenceLv3.Location = new Point(307, 344);
            this.labOffenceLv3.Margin = new Padding(6, 4, 6, 4);
            this.labOffenceLv3.Name = "labOffenceLv3";
            this.labOffenceLv3.Size = new Size(74, 16);
            this.labOffenceLv3.TabIndex = 59;
            this.labOffenceLv3.Text = "0 of 1";
            this.labOffenceLv3.TextAlign = ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new Point(48, 368);
            this.label4.Margin = new Padding(6, 4, 6, 4);
            this.label4.Name = "label4";
            this.label4.Size = new Size(87, 16);
            this.label4.TabIndex = 57;
            this.label4.Text = "Driver Status:";
            // 
            // labDriverStatus
            // 
            this.labDriverStatus.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labDriverStatus.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labDriverStatus.Location = new Point(189, 368);
            this.labDriverStatus.Margin = new Padding(6, 4, 6, 4);
            this.labDriverStatus.Name = "labDriverStatus";
            this.labDriverStatus.Size = new Size(191, 16);
            this.labDriverStatus.TabIndex = 59;
            this.labDriverStatus.Text = "Suspended";
            this.labDriverStatus.TextAlign = ContentAlignment.TopRight;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnSave.DialogResult = DialogResult.OK;
            this.btnSave.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.Location = new Point(233, 508);
            this.btnSave.Margin = new Padding(1);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(153, 30);
            this.btnSave.TabIndex = 62;
            this.btnSave.Text = "&Ok";
            this.btnSave.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Image = Resources.Refresh;
            this.btnRefresh.Location = new Point(252, 167);
            this.btnRefresh.Margin = new Padding(1);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(134, 30);
            this.btnRefresh.TabIndex = 63;
            this.btnRefresh.TextAlign = ContentAlignment.MiddleRight;
            this.btnRefresh.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.panel1.BackColor = Color.Pink;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.labMessage);
            this.panel1.Location = new Point(7, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(379, 51);
            this.panel1.TabIndex = 64;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new Point(49, 202);
            this.label12.Margin = new Padding(6, 4, 6, 4);
            this.label12.Name = "label12";
            this.label12.Size = new Size(63, 16);
            this.label12.TabIndex = 57;
            this.label12.Text = "Driver ID:";
            // 
            // labDriverID
            // 
            this.labDriverID.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.labDriverID.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labDriverID.Location = new Point(190, 202);
            this.labDriverID.Margin = new Padding(6, 4, 6, 4);
            this.labDriverID.Name = "labDriverID";
            this.labDriverID.Size = new Size(191, 16);
            this.labDriverID.TabIndex = 59;
            this.labDriverID.Text = "1234";
            this.labDriverID.TextAlign = ContentAlignment.TopRight;
            // 
            // statusView
            // 
            this.statusView.BackColor = SystemColors.Control;
            this.statusView.Location = new Point(52, 391);
            this.statusView.Message = "";
            this.statusView.Name = "statusView";
            this.statusView.Size = new Size(334, 26);
            this.statusView.Status = default(GenLib.UI.CommonStatusView.CommonStatus);
            this.statusView.TabIndex = 65;
            this.statusView.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(49, 448);
            this.label3.Margin = new Padding(6, 4, 6, 4);
            this.label3.Name = "label3";
            this.label3.Size = new Size(66, 16);
            this.label3.TabIndex = 57;
            this.label3.Text = "Trailer ID:";
            this.label3.Click += new EventHandler(this.label2_Click);
            // 
            // labTrailerID
            // 
            this.labTrailerID.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.labTrailerID.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labTrailerID.Location = new Point(137, 448);
            this.labTrailerID.Margin = new Padding(6, 4, 6, 4);
            this.labTrailerID.Name = "labTrailerID";
            this.labTrailerID.Size = new Size(244, 16);
            this.labTrailerID.TabIndex = 59;
            this.labTrailerID.Text = "N/A";
            this.labTrailerID.TextAlign = ContentAlignment.TopRight;
            // 
            // OverweightWarningForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(396, 548);
            this.ControlBox = false;
            this.Controls.Add(this.statusView);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.labPercent);
            this.Controls.Add(this.btnEditDriver);
            this.Controls.Add(this.labOffenceLv3);
            this.Controls.Add(this.labOffenceLv2);
            this.Controls.Add(this.labOffenceLv1);
            this.Controls.Add(this.labDriverStatus);
            this.Controls.Add(this.labCompany);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.labDriverID);
            this.Controls.Add(this.labDriverName);
            this.Controls.Add(this.labLevel3);
            this.Controls.Add(this.labLevel2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labLevel1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labOverWeight);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.labMaxWeight);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.labWeight);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.labTrailerID);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labTruckNum);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labDateTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnPrint);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(412, 521);
            this.Name = "OverweightWarningForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Overweight Warning";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
