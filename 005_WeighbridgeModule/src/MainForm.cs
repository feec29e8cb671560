/*
 * Runs the program's window in two states, the login screen and a logged-in session.
 * LoginForm_LogInSucc moves the view model from the login screen into _vm, connects the devices
 * and builds the scale dashboards. It also binds the grid and hooks the view model and session
 * events before the first ticket search. The toolbar, the grid and the camera tiles open tickets
 * through OpenTicket, which searches the local list again once the ticket window closes. LogOff
 * unhooks everything, clears _vm and passes the session to a new login screen.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using GenLib.Utils;
using WeighbridgeModule.Config;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Model;
using WeighbridgeModule.ViewModel;

namespace WeighbridgeModule
{
    /// <summary>
    /// The program's window: the login screen until a user logs in, then the ticket list of the
    /// session with its warning banner and upload status line, and a side panel with a dashboard
    /// for each configured scale. Log off (or closing the window) ends the session.
    /// </summary>
    public class MainForm : Form
    {
        private static readonly string LogSource = "MainForm";

        /// <summary>
        /// The login screen on display; null while a session runs.
        /// </summary>
        private LoginForm _loginForm;
        /// <summary>
        /// Set at login and cleared by LogOff; the toolbar handlers use it without a null check,
        /// while RefreshUploadStatus and Vm_WarningMessageUpdated check it.
        /// </summary>
        private MainViewModel _vm;
        /// <summary>
        /// Sits between the grid and _vm.Tickets, so the grid can be told to reread the list when
        /// it changes in place.
        /// </summary>
        private readonly BindingSource _tickets = new BindingSource();

        public MainForm()
        {
            InitializeComponent();
            // No previous session at start, so the login screen has no upload state to show.
            ShowLoginForm(null);
        }

        /// <summary>
        /// A new login screen; with the previous session it shows that session's upload state.
        /// </summary>
        void ShowLoginForm(Session prevSession)
        {
            // Hidden so that only the login screen can be used until someone logs in.
            panelMain.Visible = false;
            _loginForm = new LoginForm { Dock = DockStyle.Fill, PrevSession = prevSession };
            _loginForm.LogInSucc += LoginForm_LogInSucc;
            Controls.Add(_loginForm);
            _loginForm.BringToFront();
        }

        /// <summary>
        /// The order matters: devices are connected before the list is shown, and the filter is
        /// taken from the toolbar before the first search, so the list matches what the search box
        /// shows.
        /// </summary>
        async void LoginForm_LogInSucc(object sender, EventArgs e)
        {
            _vm = _loginForm.MainViewModel;
            // The login screen finishes its click handler after this event, so it is disposed later.
            var loginForm = _loginForm;
            _loginForm = null;
            loginForm.Visible = false;
            // BeginInvoke waits until the current message is handled, so the login screen is
            // removed only after its click handler has returned.
            BeginInvoke(new Action(() => { Controls.Remove(loginForm); loginForm.Dispose(); }));

            // ConnectAll runs on these settings, so they are assigned first.
            Device.Instance.Settings = Program.Settings;
            ConnectDevices();

            _vm.CurrentTruckNumber = _vm.Filter.TruckNumber = txtSearch.Text.Trim();
            _vm.Filter.OpenTicketsOnly = chkOpenOnly.Checked;
            _tickets.DataSource = _vm.Tickets;
            _vm.TicketListUpdated += Vm_TicketListUpdated;
            _vm.WarningMessageUpdated += Vm_WarningMessageUpdated;
            _vm.Session.UploadStatusChanged += Session_UploadStatusChanged;
            // Shows the upload state at once instead of waiting up to 10 s for the first timer
            // tick.
            RefreshUploadStatus();
            timerStatus.Start();
            panelMain.Visible = true;

            // The local list first: it shows at once, and also when the server cannot be reached.
            await _vm.SearchLocalTickets();
            await _vm.DownloadLatestTickets();
        }

        /// <summary>
        /// A failed connection is only logged and the dashboards are still built, so a missing
        /// device does not block work on tickets.
        /// </summary>
        void ConnectDevices()
        {
            try
            {
                Device.Instance.ConnectAll();
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Failed to connect the devices: {ex.Message}");
            }
            InitScalePanel();
        }

        /// <summary>
        /// One dashboard per configured scale, stacked in the side panel.
        /// </summary>
        void InitScalePanel()
        {
            while (panelScales.Controls.Count > 0) panelScales.Controls[0].Dispose();
            // Each dashboard is placed under the one before it; heights of 200 and 150 give tops
            // of 0 and 200.
            int top = 0;
            foreach (ScaleSettings scale in Program.Settings.Scales)
            {
                var view = new ScaleDashboardView { Settings = Program.Settings, ScaleSettings = scale, Location = new Point(0, top) };
                // The sub-views are built before the height is read from GetContentHeight below.
                view.InitSubViews();
                view.CameraTakePhotoClicked += Dashboard_CameraTakePhotoClicked;
                panelScales.Controls.Add(view);
                // Narrower than the panel by one scroll bar width, so the stack still fits when
                // the panel shows its vertical scroll bar.
                view.Size = new Size(panelScales.ClientSize.Width - SystemInformation.VerticalScrollBarWidth, view.GetContentHeight());
                top += view.Height;
            }
        }

        void Dashboard_CameraTakePhotoClicked(object sender, ScaleCameraEventArgs e)
        {
            TicketViewModel ticketVm = OpenTicketFromCamera(e.Camera);
            // Null means the operator closed the plate reading, so nothing is opened.
            if (ticketVm != null) OpenTicket(() => ticketVm);
        }

        /// <summary>
        /// Reads the plate on a photo from the tile's camera (AnprForm) and opens the ticket of the plate's truck,
        /// or of the plate itself when no truck has it, on the tile's scale and direction: the open ticket the list
        /// holds for that truck, else a new one. Null when the operator closes the plate reading without a plate.
        /// </summary>
        internal TicketViewModel OpenTicketFromCamera(CameraView view)
        {
            string plate;
            using (var anpr = new AnprForm { Camera = view.Camera })
            {
                // Closing the dialog or returning no plate ends here; the using disposes the
                // dialog in both cases.
                if (anpr.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(anpr.PlateNumber)) return null;
                plate = anpr.PlateNumber;
            }
            // The plate is matched case-insensitively against local trucks. If truck T42 has plate
            // ABC123, the number becomes T42; if no truck has that plate, the plate text itself is
            // used.
            Truck truck = _vm.Session.Trucks.FindTrucksInLocalDatabase(plate).Find(t => string.Equals(t.PlateNumber, plate, StringComparison.OrdinalIgnoreCase));
            string truckNumber = truck == null ? plate : truck.TruckNumber;
            Logger.Info(LogSource, $"Plate {plate} read on scale {view.ScaleId} ({view.ScaleDirection}): truck {truckNumber}");
            // Only tickets in the list as it is now filtered are searched, so an open ticket
            // hidden by the filter is not found here.
            Ticket open = _vm.Tickets.Find(t => t.Status == TicketStatus.Open && string.Equals(t.TruckNumber, truckNumber, StringComparison.OrdinalIgnoreCase));
            return open != null
                ? _vm.EditTicket(open.TicketNumber, view.ScaleId, view.ScaleDirection)
                : _vm.AddTicket(truckNumber, 0, view.ScaleId, view.ScaleDirection);
        }

        void Vm_TicketListUpdated(object sender, EventArgs e)
        {
            // false: the items changed, not their properties, so the columns stay as they are.
            _tickets.ResetBindings(false);
        }

        void Vm_WarningMessageUpdated(object sender, EventArgs e)
        {
            WarningMessage warning = _vm?.CurrentWarning;
            labWarning.Visible = warning != null;
            if (warning == null) return;
            labWarning.Text = warning.Message;
            // Critical shows pink, Warning khaki and Loading wheat; any other type shows light
            // green.
            labWarning.BackColor = warning.MessageType == WarningMessageType.Critical ? Color.Pink
                : warning.MessageType == WarningMessageType.Warning ? Color.Khaki
                : warning.MessageType == WarningMessageType.Loading ? Color.Wheat : Color.LightGreen;
        }

        void Session_UploadStatusChanged(object sender, ProgressEventArgs e)
        {
            RefreshUploadStatus();
        }

        void RefreshUploadStatus()
        {
            // With no session there is nothing to show.
            if (_vm == null) return;
            labUploadStatus.Text = _vm.UploadStatusText;
            labUploadingStatus.Text = _vm.UploadingStatusText;
        }

        void gridTickets_SelectionChanged(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty.
            if (_vm != null && gridTickets.CurrentRow?.DataBoundItem is Ticket ticket)
                _vm.SelectTicket(ticket.TicketNumber);
        }

        async void btnSearch_Click(object sender, EventArgs e)
        {
            _vm.CurrentTruckNumber = _vm.Filter.TruckNumber = txtSearch.Text.Trim();
            _vm.Filter.OpenTicketsOnly = chkOpenOnly.Checked;
            await _vm.SearchLocalTickets();
        }

        /// <summary>
        /// A new ticket for the truck typed in the search box.
        /// </summary>
        void btnNew_Click(object sender, EventArgs e)
        {
            _vm.CurrentTruckNumber = txtSearch.Text.Trim();
            if (string.IsNullOrEmpty(_vm.CurrentTruckNumber))
            {
                MessageBox.Show(this, "Type the truck number in the search box first.", "New ticket", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The ticket has no scale and an Inbound direction.
            OpenTicket(() => _vm.AddTicket(_vm.CurrentTruckNumber, 0, null, ScaleDirection.Inbound));
        }

        void btnEdit_Click(object sender, EventArgs e)
        {
            // Also reached by double-clicking a cell, so this check is the only guard against
            // having no ticket selected.
            if (!_vm.EditTicketEnabled) return;
            OpenTicket(() => _vm.EditTicket(_vm.SelectedTicketNum, null, ScaleDirection.Inbound));
        }

        /// <summary>
        /// The ticket window on the view model made; the list is searched again after it closes.
        /// </summary>
        async void OpenTicket(Func<TicketViewModel> makeViewModel)
        {
            TicketViewModel ticketVm;
            try
            {
                // Made inside the try, so a failure shows a message and no ticket window opens.
                ticketVm = makeViewModel();
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Failed to open the ticket: {ex.Message}");
                MessageBox.Show(this, $"Failed to open the ticket: {ex.Message}", "Ticket", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The form is disposed first, then the view model, and only after the modal window has
            // closed.
            using (ticketVm)
            using (var form = new TicketEditorForm { ViewModel = ticketVm })
                form.ShowDialog(this);
            // Searches again, so changes made in the ticket window appear in the list.
            await _vm.SearchLocalTickets();
        }

        async void btnRefresh_Click(object sender, EventArgs e)
        {
            await _vm.DownloadLatestTickets();
        }

        void btnSettings_Click(object sender, EventArgs e)
        {
            var configEditor = new ConfigEditor();
            configEditor.Settings = General.CopyFrom(Program.Settings) as Settings;
            configEditor.InstallationSettings = General.CopyFrom(Program.InstallationSettings) as InstallationSettings;
            if (configEditor.ShowDialog(this) == DialogResult.OK)
            {
                // Only on OK are the edited values written into the existing Program objects,
                // which are then saved.
                General.OverwriteFieldValues(configEditor.Settings, Program.Settings);
                General.OverwriteFieldValues(configEditor.InstallationSettings, Program.InstallationSettings);
                Program.SaveSettings();
            }
            configEditor.Dispose();
            // The editor disconnects every device when it closes.
            Device.Instance.Settings = Program.Settings;
            // Runs whether or not the editor was confirmed, and it also rebuilds the dashboards.
            ConnectDevices();
        }

        void btnLogOff_Click(object sender, EventArgs e)
        {
            // The ended session goes to the login screen so it can show that session's upload
            // state.
            Session session = LogOff();
            ShowLoginForm(session);
        }

        Session LogOff()
        {
            // The timer is stopped and the events are unhooked before _vm.LogOff, so no handler
            // runs against a session that is shutting down.
            timerStatus.Stop();
            _vm.TicketListUpdated -= Vm_TicketListUpdated;
            _vm.WarningMessageUpdated -= Vm_WarningMessageUpdated;
            _vm.Session.UploadStatusChanged -= Session_UploadStatusChanged;
            _vm.LogOff();
            // Unbinds the grid from the old session's list.
            _tickets.DataSource = null;
            Session session = _vm.Session;
            _vm = null;
            return session;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Closing from the login screen has no session to end.
            if (_vm != null) LogOff();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Collects the logs and the local database into a zip file in the data folder and shows
        /// where it is (there is no diagnostics service to send it to).
        /// </summary>
        public static void ShowSendDiagnoForm()
        {
            // Named from the local time down to the second, in the data folder.
            string zipPath = Path.Combine(Program.AppDataPath, $"Diagnostics_{DateTime.Now:yyyyMMdd_HHmmss}.zip");
            try
            {
                // The archive is disposed, and so finished, before the message names its path.
                using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
                {
                    // The program folder's logs and the data folder's logs go under different
                    // entry folders, so files with the same name do not clash.
                    AddFolderToZip(zip, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"), "Logs");
                    AddFolderToZip(zip, Path.Combine(Program.AppDataPath, "Logs"), "DataLogs");
                    // The database goes at the top level of the archive.
                    AddFileToZip(zip, Path.Combine(Program.AppDataPath, Program.DatabaseFilename), Program.DatabaseFilename);
                }
                Logger.Info(LogSource, $"Diagnostics saved to {zipPath}");
                MessageBox.Show($"The logs and the database have been saved to:\n{zipPath}", "Send diagnostics", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Failed to save diagnostics: {ex.Message}");
                MessageBox.Show($"Failed to save diagnostics: {ex.Message}", "Send diagnostics", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void AddFolderToZip(ZipArchive zip, string folder, string entryFolder)
        {
            if (!Directory.Exists(folder)) return;
            // Only the files directly in the folder are added; subfolders are not.
            foreach (string file in Directory.GetFiles(folder))
                AddFileToZip(zip, file, entryFolder + "/" + Path.GetFileName(file));
        }

        /// <summary>
        /// Files still open for writing (the current log, the database) are read shared.
        /// </summary>
        static void AddFileToZip(ZipArchive zip, string file, string entryName)
        {
            // A missing file is skipped without error.
            if (!File.Exists(file)) return;
            // FileShare.ReadWrite lets the file be opened while another handle still writes to it.
            using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (Stream entry = zip.CreateEntry(entryName).Open())
                source.CopyTo(entry);
        }

        private Panel panelMain;
        private FlowLayoutPanel panelToolbar;
        private Button btnNew;
        private Button btnEdit;
        private Button btnRefresh;
        private Button btnSettings;
        private Button btnLogOff;
        private TextBox txtSearch;
        private Button btnSearch;
        private CheckBox chkOpenOnly;
        private Label labWarning;
        private DataGridView gridTickets;
        private Panel panelScales;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel labUploadStatus;
        private ToolStripStatusLabel labUploadingStatus;
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread; it fires every 10 s while a
        /// session runs.
        /// </summary>
        private Timer timerStatus;

        /// <summary>
        /// Docking takes controls from the last one added to the first, so the status strip takes
        /// the bottom, the scale panel the right, then the toolbar and warning banner the top, and
        /// the grid fills the rest. Changing the Add order changes the layout. Checking the
        /// open-only box runs the search handler, and Enter in the search box clicks Search.
        /// </summary>
        private void InitializeComponent()
        {
            panelMain = new Panel { Dock = DockStyle.Fill };
            panelToolbar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(3) };
            btnNew = new Button { Name = "btnNew", Text = "&New", Size = new Size(100, 30) };
            btnEdit = new Button { Name = "btnEdit", Text = "&Edit", Size = new Size(100, 30) };
            btnRefresh = new Button { Name = "btnRefresh", Text = "&Refresh", Size = new Size(100, 30) };
            btnSettings = new Button { Name = "btnSettings", Text = "&Settings...", Size = new Size(100, 30) };
            btnLogOff = new Button { Name = "btnLogOff", Text = "Log &off", Size = new Size(100, 30) };
            txtSearch = new TextBox { Name = "txtSearch", Width = 160, Margin = new Padding(30, 7, 3, 3) };
            btnSearch = new Button { Name = "btnSearch", Text = "Searc&h", Size = new Size(80, 30) };
            chkOpenOnly = new CheckBox { Name = "chkOpenOnly", Text = "Open tickets only", AutoSize = true, Margin = new Padding(10, 9, 3, 3) };
            labWarning = new Label { Name = "labWarning", Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleCenter, Visible = false };
            gridTickets = new DataGridView
            {
                Name = "gridTickets", Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false,
                AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                RowHeadersVisible = false, BackgroundColor = SystemColors.Window, DataSource = _tickets
            };
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Ticket", DataPropertyName = nameof(Ticket.TicketNumber), Width = 120 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Time", DataPropertyName = nameof(Ticket.GenerationTime), Width = 130 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Truck", DataPropertyName = nameof(Ticket.TruckNumber), Width = 80 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Plate", DataPropertyName = nameof(Ticket.TruckPlateNumber), Width = 80 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Customer", DataPropertyName = nameof(Ticket.CustomerName), AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Waste", DataPropertyName = nameof(Ticket.WasteType), Width = 70 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Status", DataPropertyName = nameof(Ticket.Status), Width = 80 });
            gridTickets.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Upload", DataPropertyName = nameof(Ticket.SyncStatus), Width = 90 });
            panelScales = new Panel { Name = "panelScales", Dock = DockStyle.Right, Width = 267 + SystemInformation.VerticalScrollBarWidth, AutoScroll = true, BackColor = Color.Gray };
            statusStrip = new StatusStrip { Name = "statusStrip" };
            labUploadStatus = new ToolStripStatusLabel { Name = "labUploadStatus" };
            labUploadingStatus = new ToolStripStatusLabel { Name = "labUploadingStatus" };
            timerStatus = new Timer { Interval = 10 * 1000 };

            btnNew.Click += btnNew_Click;
            btnEdit.Click += btnEdit_Click;
            gridTickets.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) btnEdit_Click(s, e); };
            btnRefresh.Click += btnRefresh_Click;
            btnSettings.Click += btnSettings_Click;
            btnLogOff.Click += btnLogOff_Click;
            btnSearch.Click += btnSearch_Click;
            chkOpenOnly.CheckedChanged += btnSearch_Click;
            txtSearch.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) { e.Handled = true; btnSearch.PerformClick(); } };
            gridTickets.SelectionChanged += gridTickets_SelectionChanged;
            timerStatus.Tick += (s, e) => RefreshUploadStatus();

            panelToolbar.Controls.AddRange(new Control[] { btnNew, btnEdit, btnRefresh, btnSettings, btnLogOff, txtSearch, btnSearch, chkOpenOnly });
            statusStrip.Items.AddRange(new ToolStripItem[] { labUploadStatus, labUploadingStatus });
            panelMain.Controls.Add(gridTickets);
            panelMain.Controls.Add(labWarning);
            panelMain.Controls.Add(panelToolbar);
            panelMain.Controls.Add(panelScales);
            panelMain.Controls.Add(statusStrip);
            Controls.Add(panelMain);

            Text = "Dalvaria Weighbridge Module";
            ClientSize = new Size(1024, 768);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
