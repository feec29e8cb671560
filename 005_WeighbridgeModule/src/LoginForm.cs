/*
 * Login screen for the weighbridge module: it shows site details from
 * Program.InstallationSettings, collects credentials and runs an asynchronous login through
 * LoginViewModel, then raises LogInSucc with MainViewModel already set. When a PrevSession is
 * given before OnLoad, its upload progress drives a coloured status bar at the bottom. Settings
 * are edited on copies and written back only on OK, and a changed server clears the cached branch
 * details and forces a confirmation before the next login.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using WeighbridgeModule.Config;
using WeighbridgeModule.Utils;
using WeighbridgeModule.ViewModel;
using WeighbridgeModule.Model;
using GenLib.Utils;
using System.Reflection;
using WeighbridgeModule.TicketEditorViews;
using System.Collections.Generic;

namespace WeighbridgeModule {
	public class LoginForm : UserControl {

		private System.ComponentModel.IContainer components = null;
		private Button btnLogin;
		private TextBox textBox1;
		private TextBox textBox2;
		private Label label4;
		private Label labCompany;
		private Button btnSettings;
		private Label labSiteInfo;
		private Label label6;
		private Label label5;
		private Label labVersion;
		private Panel panel1;
		private Label labStatus;
		private PictureBox pictureBox1;
		private PictureBox pictureBox3;
		private PictureBox pictureBox2;
		private PictureBox pictureBox4;
		private Button btnResume;
		private Label labLoginStatus;
		private Button btnRecoverMode;
		private Button btnDebugTest;
		private Label labBranchInfo;
		private Label labBranch;

		/// <summary>
		/// Holds the current user name shown in textBox1 and the OfflineAuthenticateFirst flag,
		/// which persists between login attempts.
		/// </summary>
		private WeighbridgeModule.ViewModel.LoginViewModel _viewModel = new WeighbridgeModule.ViewModel.LoginViewModel();

		/// <summary>
		/// Must be assigned before the control loads; OnLoad subscribes to it only once, so a later
		/// assignment gets no upload-status updates.
		/// </summary>
		internal WeighbridgeModule.Model.Session PrevSession { get; set; }
		/// <summary>
		/// Raised only after MainViewModel has been set, so handlers can read it.
		/// </summary>
		public event EventHandler LogInSucc;


		/// <summary>
		/// Nothing in this class makes these three buttons visible again.
		/// </summary>
		public LoginForm() {
			InitializeComponent();

			btnResume.Visible = false;
			btnRecoverMode.Visible = false;
			btnDebugTest.Visible = false;
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			labVersion.Text = string.Format("{0}", Assembly.GetExecutingAssembly().GetName().Version);

			if (PrevSession != null) {
				PrevSession.UploadStatusChanged += PrevSession_UploadStatusChanged;
			}
			this.RefreshViews();

			// This subscription is removed again on dispose, together with handlers on PrevSession.
			SessionManager.Instance.LoginProgressChanged += Instance_LoginProgressChanged;
			this.Disposed += LoginForm_Disposed;
		}

		void Instance_LoginProgressChanged(object sender, Model.DownloadManager.ProgressChangedEventArgs e) {
			labLoginStatus.Text =e.Message;
			labLoginStatus.Refresh();
		}

		/// <summary>
		/// Undoes the subscriptions made in OnLoad.
		/// </summary>
		private void LoginForm_Disposed(object sender, EventArgs e) {
			SessionManager.Instance.LoginProgressChanged -= Instance_LoginProgressChanged;
			if (PrevSession != null) {
				EventHelper.RemoveAllEventHandlersdSubscribedBySubscriber(PrevSession, this);
			}
		}

		/// <summary>
		/// Also called directly from RefreshViews with a null event. Traces: null event, 4 pending
		/// gives "4 ticket(s) haven't been uploaded yet" on pink; Total 10, Current 3 gives
		/// "Uploading 3 of 10" on wheat; Total 0 leaves ticketUploaded at -1 and ticketsRemaining
		/// at 0, so it reports all uploaded on green.
		/// </summary>
		private void PrevSession_UploadStatusChanged(object sender, WeighbridgeModule.Model.ProgressEventArgs e) {
			WeighbridgeModule.Model.Session prevSession = this.PrevSession;
			if (prevSession == null) {
				labStatus.Visible = false;
				return;
			}
			int ticketsRemaining = 0;
			// A value of -1 marks the case with no active upload.
			int ticketUploaded = -1;

			if (e == null) {
				ticketsRemaining = prevSession.UploadPendingCount;
			}
			else {
				if (e.Total > 0) {
					ticketUploaded = e.Current;
					// In this branch ticketsRemaining holds the batch total, not a remaining
					// count.
					ticketsRemaining = e.Total;
				}
			}
			if (ticketUploaded >= 0) {
				labStatus.Text = $"Uploading {ticketUploaded} of {ticketsRemaining} ticket(s)...";
				labStatus.BackColor = Color.Wheat;
			}
			else {
				if (ticketsRemaining > 0) {
					labStatus.Text = $"{ticketsRemaining} ticket(s) haven't been uploaded yet.";
					labStatus.BackColor = Color.Pink;
				}
				else {
					labStatus.Text = $"All tickets have been uploaded.";
					labStatus.BackColor = Color.LightGreen;
				}
			}
			labStatus.Visible = true;
		}

		/// <summary>
		/// Re-run after settings are saved, so every displayed value is re-read from the live
		/// settings object.
		/// </summary>
		void RefreshViews() {
			var installParams = Program.InstallationSettings;
			labCompany.Text = installParams.Company;
			labSiteInfo.Text = installParams.ReadableSiteInfo;
			// An empty branch id means the branch has not been fetched yet, for example just after
			// a server change cleared it.
			if (string.IsNullOrEmpty(installParams.SiteBranchId)) {
				labBranchInfo.Text = "To be retrieved";
				labBranchInfo.ForeColor = SystemColors.GrayText;
			}
			else {
				labBranchInfo.Text = installParams.ReadableBranchInfo;
				labBranchInfo.ForeColor = SystemColors.ControlText;
			}
			textBox1.Text = _viewModel.User.UserName;
			
			PrevSession_UploadStatusChanged(null, null);
		}

		async void btnLogin_Click(object sender, EventArgs e) {
			WeighbridgeModule.Config.InstallationSettings installSettings = Program.InstallationSettings;
			// The prompt appears only when the server changed; any answer other than Yes cancels
			// the login.
			if (_viewModel.ServerHasChanged(installSettings) && 
				FormLogger.ShowMessageBoxWithLog(this, 
					"You have changed server settings. The cached data will be cleared. Any changes haven't been uploaded to server will be lost.\n\nAre you sure to continue?", 
					"Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, "FormLogger") != DialogResult.Yes) {
				return;
			}
			// Reset here because btnResume_Click sets it to true and the view model keeps the
			// value.
			_viewModel.OfflineAuthenticateFirst = false;
			await DoLogin();
		}

		/// <summary>
		/// Null until a login succeeds.
		/// </summary>
		internal WeighbridgeModule.ViewModel.MainViewModel MainViewModel { get; private set; }
		
		/// <summary>
		/// Shared by the login and resume buttons. Inputs and settings are disabled while
		/// LoginAsync runs, so a second attempt cannot start. The success and failure branches both
		/// fall through to the same restore steps.
		/// </summary>
		async Task DoLogin() {
			pictureBox1.Visible = true;
			btnLogin.Text = "Logging in...";
			// Chained assignment, so all four controls receive false.
			textBox2.Enabled = textBox1.Enabled = btnLogin.Enabled = btnSettings.Enabled = false;
			labLoginStatus.Text = string.Empty;
			labLoginStatus.Visible = true;
			WeighbridgeModule.ViewModel.LoginAsyncResult loginResult = await _viewModel.LoginAsync(textBox1.Text, textBox2.Text);
			if (loginResult.Result.Succ) {
				WeighbridgeModule.ViewModel.MainViewModel sessionViewModel = loginResult.SessionViewModel;
				this.MainViewModel = sessionViewModel;
				this.LogInSucc?.Invoke(this, EventArgs.Empty);
			} else {
				FormLogger.ShowMessageBoxWithLog(this, loginResult.Result.ErrorMessage, "Login failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, "FormLogger");
			}
			pictureBox1.Visible = false;
			btnLogin.Text = "Login";
			textBox2.Enabled = textBox1.Enabled = btnLogin.Enabled = btnSettings.Enabled = true;
			labLoginStatus.Text = string.Empty;
			labLoginStatus.Visible = false;
		}


		void OnLoggedOff(object sender, EventArgs e) {
			this.Show();
		}

		/// <summary>
		/// The editor works on copies, so Cancel leaves the live settings untouched. On OK the
		/// field values are copied into the existing objects rather than replacing them, so any
		/// other holders of Program.Settings see the change.
		/// </summary>
		void btnSettings_Click(object sender, EventArgs e) {
			WeighbridgeModule.Config.ConfigEditor configEditor = new WeighbridgeModule.Config.ConfigEditor();
			configEditor.Settings = General.CopyFrom(Program.Settings) as WeighbridgeModule.Config.Settings;
			configEditor.InstallationSettings = General.CopyFrom(Program.InstallationSettings) as WeighbridgeModule.Config.InstallationSettings;
			if (configEditor.ShowDialog(this) == DialogResult.OK) {
				General.OverwriteFieldValues(configEditor.Settings, Program.Settings);
				General.OverwriteFieldValues(configEditor.InstallationSettings, Program.InstallationSettings);
				// Branch and scale site belong to the old server. Once they are blanked,
				// RefreshViews shows "To be retrieved".
				if (_viewModel.ServerHasChanged(Program.InstallationSettings)) {
					//Clear branch and scale site.
					Program.InstallationSettings.ScaleSiteName = string.Empty;
					Program.InstallationSettings.SiteBranchId = string.Empty;
					Program.InstallationSettings.SiteBranchName = string.Empty;
				}
				Program.SaveSettings();
				RefreshViews();
			}
			// Runs whatever the dialog result was.
			configEditor.Dispose();
		}

		void button1_Click(object sender, EventArgs e) {
		}

		/// <summary>
		/// textBox1 uses this handler as well, so Enter in either box triggers the login button.
		/// </summary>
		private void textBox2_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				e.Handled = true;
				btnLogin.PerformClick();
			}
		}
		
		/// <summary>
		/// Uses the same DoLogin path with OfflineAuthenticateFirst set to true.
		/// </summary>
		private async void btnResume_Click(object sender, EventArgs e) {
			_viewModel.OfflineAuthenticateFirst = true;
			await DoLogin();
		}
		
		private void btnRecoverMode_Click(object sender, EventArgs e) {
			// The recovery session is created for the view model's current user before the modal
			// dialog opens; the using block disposes the form when it closes.
			var session = SessionManager.Instance.StartRecovery(_viewModel.User);
			using (var form = new RecoveryForm() { Session = session })
				form.ShowDialog();
		}

		/// <summary>
		/// Builds five sample questions, each starting with an empty-key "Please select" option,
		/// and shows them in the waste-type alert dialog.
		/// </summary>
		private void btnDebugTest_Click(object sender, EventArgs e) {
			using (WasteTypeAlertForm questionForm = new WasteTypeAlertForm()) {
				List<WeighbridgeModule.Model.Question> questions = new List<Model.Question>();
				for (int i = 0; i < 5; i++) {
					List<KeyValuePair<string, string>> options = new List<KeyValuePair<string, string>>();
					options.Add(new KeyValuePair<string, string>("", "Please select"));
					options.Add(new KeyValuePair<string, string>("item1", "Testing item 1"));
					options.Add(new KeyValuePair<string, string>("item2", "Testing item 2"));
					options.Add(new KeyValuePair<string, string>("item3", "Testing item 3"));
					questions.Add(new Model.Question() { Title = $"Testing question #{i + 1} LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG LONG TEXT\nLine2\nLine3", Id = Guid.NewGuid().ToString(), Options = options });
				}
				questionForm.Message = "Testing detail message www.google.com, lalal longl ong \nline2\nline3\nend";
				questionForm.Title = FormTranslator.T("Testing waste type alerts");
				questionForm.Questions = questions;
				questionForm.ShowDialog();
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. The header and version labels are docked at the top, labStatus is
		/// docked at the bottom, and the login controls sit in panel1.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
			this.btnLogin = new Button();
			this.textBox1 = new TextBox();
			this.textBox2 = new TextBox();
			this.label4 = new Label();
			this.labCompany = new Label();
			this.labSiteInfo = new Label();
			this.label6 = new Label();
			this.label5 = new Label();
			this.labVersion = new Label();
			this.panel1 = new Panel();
			this.btnDebugTest = new Button();
			this.btnRecoverMode = new Button();
			this.labLoginStatus = new Label();
			this.btnResume = new Button();
			this.pictureBox3 = new PictureBox();
			this.pictureBox2 = new PictureBox();
			this.pictureBox1 = new PictureBox();
			this.btnSettings = new Button();
			this.labBranchInfo = new Label();
			this.labBranch = new Label();
			this.labStatus = new Label();
			this.pictureBox4 = new PictureBox();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			this.SuspendLayout();
			// 
			// btnLogin
			// 
			this.btnLogin.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.btnLogin.Location = new Point(161, 179);
			this.btnLogin.Name = "btnLogin";
			this.btnLogin.Size = new Size(195, 30);
			this.btnLogin.TabIndex = 8;
			this.btnLogin.Text = "&Login";
			this.btnLogin.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnLogin.UseVisualStyleBackColor = true;
			this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
			// 
			// textBox1
			// 
			this.textBox1.AcceptsReturn = true;
			this.textBox1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBox1.Location = new Point(161, 120);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new Size(194, 22);
			this.textBox1.TabIndex = 5;
			this.textBox1.KeyDown += new KeyEventHandler(this.textBox2_KeyDown);
			// 
			// textBox2
			// 
			this.textBox2.AcceptsReturn = true;
			this.textBox2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textBox2.Location = new Point(161, 145);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new Size(194, 22);
			this.textBox2.TabIndex = 7;
			this.textBox2.UseSystemPasswordChar = true;
			this.textBox2.KeyDown += new KeyEventHandler(this.textBox2_KeyDown);
			// 
			// label4
			// 
			this.label4.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.label4.ForeColor = Color.DimGray;
			this.label4.Location = new Point(19, 20);
			this.label4.Margin = new Padding(6, 0, 6, 0);
			this.label4.Name = "label4";
			this.label4.Size = new Size(137, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "Company:";
			this.label4.TextAlign = ContentAlignment.MiddleRight;
			// 
			// labCompany
			// 
			this.labCompany.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labCompany.Location = new Point(160, 16);
			this.labCompany.Margin = new Padding(6, 0, 6, 0);
			this.labCompany.Name = "labCompany";
			this.labCompany.Size = new Size(350, 24);
			this.labCompany.TabIndex = 1;
			this.labCompany.Text = "Company name";
			this.labCompany.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// labSiteInfo
			// 
			this.labSiteInfo.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labSiteInfo.Location = new Point(160, 40);
			this.labSiteInfo.Margin = new Padding(6, 0, 6, 0);
			this.labSiteInfo.Name = "labSiteInfo";
			this.labSiteInfo.Size = new Size(350, 24);
			this.labSiteInfo.TabIndex = 3;
			this.labSiteInfo.Text = "100";
			this.labSiteInfo.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.label6.ForeColor = Color.DimGray;
			this.label6.Location = new Point(19, 44);
			this.label6.Margin = new Padding(6, 0, 6, 0);
			this.label6.Name = "label6";
			this.label6.Size = new Size(137, 16);
			this.label6.TabIndex = 2;
			this.label6.Text = "Site:";
			this.label6.TextAlign = ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.BackColor = Color.DimGray;
			this.label5.Dock = DockStyle.Top;
			this.label5.Font = new Font("Century Gothic", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.label5.ForeColor = Color.Linen;
			this.label5.Location = new Point(0, 0);
			this.label5.Margin = new Padding(6, 0, 6, 0);
			this.label5.Name = "label5";
			this.label5.Size = new Size(816, 84);
			this.label5.TabIndex = 20;
			this.label5.Text = "Dalvaria Weighbridge Module";
			this.label5.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// labVersion
			// 
			this.labVersion.BackColor = Color.DarkGray;
			this.labVersion.Dock = DockStyle.Top;
			this.labVersion.Font = new Font("Century Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.labVersion.ForeColor = Color.Linen;
			this.labVersion.Location = new Point(0, 84);
			this.labVersion.Margin = new Padding(6, 0, 6, 0);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new Size(816, 22);
			this.labVersion.TabIndex = 21;
			this.labVersion.Text = "Version 0.9 (beta)";
			this.labVersion.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// panel1
			// 
			this.panel1.Anchor = AnchorStyles.Top;
			this.panel1.Controls.Add(this.btnDebugTest);
			this.panel1.Controls.Add(this.btnRecoverMode);
			this.panel1.Controls.Add(this.labLoginStatus);
			this.panel1.Controls.Add(this.btnResume);
			this.panel1.Controls.Add(this.pictureBox3);
			this.panel1.Controls.Add(this.pictureBox2);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.btnLogin);
			this.panel1.Controls.Add(this.btnSettings);
			this.panel1.Controls.Add(this.labBranchInfo);
			this.panel1.Controls.Add(this.labSiteInfo);
			this.panel1.Controls.Add(this.labBranch);
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.textBox2);
			this.panel1.Controls.Add(this.labCompany);
			this.panel1.Location = new Point(150, 113);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(516, 305);
			this.panel1.TabIndex = 22;
			// 
			// btnDebugTest
			// 
			this.btnDebugTest.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.btnDebugTest.Location = new Point(362, 251);
			this.btnDebugTest.Name = "btnDebugTest";
			this.btnDebugTest.Size = new Size(148, 30);
			this.btnDebugTest.TabIndex = 19;
			this.btnDebugTest.Text = "DEBUG TEST";
			this.btnDebugTest.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnDebugTest.UseVisualStyleBackColor = true;
			this.btnDebugTest.Click += new EventHandler(this.btnDebugTest_Click);
			// 
			// btnRecoverMode
			// 
			this.btnRecoverMode.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.btnRecoverMode.Location = new Point(362, 215);
			this.btnRecoverMode.Name = "btnRecoverMode";
			this.btnRecoverMode.Size = new Size(148, 30);
			this.btnRecoverMode.TabIndex = 18;
			this.btnRecoverMode.Text = "Recover mode";
			this.btnRecoverMode.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnRecoverMode.UseVisualStyleBackColor = true;
			this.btnRecoverMode.Click += new EventHandler(this.btnRecoverMode_Click);
			// 
			// labLoginStatus
			// 
			this.labLoginStatus.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.labLoginStatus.ForeColor = Color.DimGray;
			this.labLoginStatus.Location = new Point(6, 260);
			this.labLoginStatus.Margin = new Padding(6, 0, 6, 0);
			this.labLoginStatus.Name = "labLoginStatus";
			this.labLoginStatus.Size = new Size(504, 16);
			this.labLoginStatus.TabIndex = 17;
			this.labLoginStatus.Text = "status";
			this.labLoginStatus.TextAlign = ContentAlignment.MiddleCenter;
			this.labLoginStatus.Visible = false;
			// 
			// btnResume
			// 
			this.btnResume.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.btnResume.Location = new Point(362, 179);
			this.btnResume.Name = "btnResume";
			this.btnResume.Size = new Size(148, 30);
			this.btnResume.TabIndex = 16;
			this.btnResume.Text = "DEBUG: Resume";
			this.btnResume.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnResume.UseVisualStyleBackColor = true;
			this.btnResume.Click += new EventHandler(this.btnResume_Click);
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = global::WeighbridgeModule.Properties.Resources.Key_24;
			this.pictureBox3.Location = new Point(105, 146);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new Size(51, 19);
			this.pictureBox3.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox3.TabIndex = 13;
			this.pictureBox3.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = global::WeighbridgeModule.Properties.Resources.User_24;
			this.pictureBox2.Location = new Point(105, 120);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new Size(51, 19);
			this.pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 12;
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::WeighbridgeModule.Properties.Resources.Loading;
			this.pictureBox1.Location = new Point(104, 179);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(51, 30);
			this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 11;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = false;
			// 
			// btnSettings
			// 
			this.btnSettings.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.btnSettings.Image = global::WeighbridgeModule.Properties.Resources.Settings_24;
			this.btnSettings.Location = new Point(161, 215);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new Size(195, 30);
			this.btnSettings.TabIndex = 10;
			this.btnSettings.Text = "&Settings...";
			this.btnSettings.TextAlign = ContentAlignment.MiddleRight;
			this.btnSettings.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new EventHandler(this.btnSettings_Click);
			// 
			// labBranchInfo
			// 
			this.labBranchInfo.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labBranchInfo.Location = new Point(160, 64);
			this.labBranchInfo.Margin = new Padding(6, 0, 6, 0);
			this.labBranchInfo.Name = "labBranchInfo";
			this.labBranchInfo.Size = new Size(350, 24);
			this.labBranchInfo.TabIndex = 3;
			this.labBranchInfo.Text = "Name";
			this.labBranchInfo.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// labBranch
			// 
			this.labBranch.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.labBranch.ForeColor = Color.DimGray;
			this.labBranch.Location = new Point(19, 68);
			this.labBranch.Margin = new Padding(6, 0, 6, 0);
			this.labBranch.Name = "labBranch";
			this.labBranch.Size = new Size(137, 16);
			this.labBranch.TabIndex = 2;
			this.labBranch.Text = "Branch:";
			this.labBranch.TextAlign = ContentAlignment.MiddleRight;
			// 
			// labStatus
			// 
			this.labStatus.BackColor = Color.Wheat;
			this.labStatus.Dock = DockStyle.Bottom;
			this.labStatus.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.labStatus.ForeColor = Color.Black;
			this.labStatus.Location = new Point(0, 435);
			this.labStatus.Margin = new Padding(6, 0, 6, 0);
			this.labStatus.Name = "labStatus";
			this.labStatus.Size = new Size(816, 22);
			this.labStatus.TabIndex = 23;
			this.labStatus.Text = "test";
			this.labStatus.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// pictureBox4
			// 
			this.pictureBox4.BackColor = Color.Transparent;
			this.pictureBox4.Image = ((Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new Point(29, -1);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new Size(171, 175);
			this.pictureBox4.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox4.TabIndex = 24;
			this.pictureBox4.TabStop = false;
			// 
			// LoginForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.pictureBox4);
			this.Controls.Add(this.labStatus);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.labVersion);
			this.Controls.Add(this.label5);
			this.Name = "LoginForm";
			this.Size = new Size(816, 457);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
