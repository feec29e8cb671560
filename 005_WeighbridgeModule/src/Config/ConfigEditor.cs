/*
 * Hosts a settings dialog where picking a category in the left list loads a matching editor
 * control into the content panel. Each editor is built on first use, kept for reuse, and bound to
 * the form's Settings and InstallationSettings objects. Before any switch, Save or discard, the
 * current editor writes its fields back. Save keeps the form open if that write fails. Any other
 * close serializes both objects to JSON, compares them with Program's settings, and asks before
 * discarding. Devices are disconnected once the form has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Device = WeighbridgeModule.Device;
using GLUtils = GenLib.Utils;
using WeighbridgeModule.Config.PaymentTerminal;
using WeighbridgeModule.Config.Scale;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.Config
{
	/// <summary>
	/// Configuration Editor form (for Scale, Camera and Anpr)
	/// </summary>
	public class ConfigEditor : Form
	{
		/// <summary>
		/// This initializer reads LogSource, which is declared below it; that works because static
		/// fields are set before any instance field initializer runs.
		/// </summary>
		private readonly FormLogger m_formLogger = new FormLogger(LogSource);
		private static readonly string LogSource = "ConfigEditor";

		/// <summary>
		/// Each value must match the position of its item in listCategory, because the selected
		/// index is cast straight to this enum (General is 0, Advanced is 7).
		/// </summary>
		enum Categories
		{
			General,
			Scales,
			Camera,
			Anpr,
			Pos,
			Docket,
			Legislation,
			Advanced
		}

		/// <summary>
		/// Copy of settings to be worked on in case OK is clicked
		/// </summary>
		public Settings Settings { get; set; }

		/// <summary>
		/// Installation Settings
		/// </summary>
		public InstallationSettings InstallationSettings { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public ConfigEditor()
		{
			InitializeComponent();

			Shared.RestoreFormLocationAndSize(this);

			m_formLogger.AttachFormLifeCycleLogging(this);
			m_formLogger.AttachButtonLogging(this);
		}

		/// <summary>
		/// On load, show first config page
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Selecting item 0 raises SelectedIndexChanged, and that handler is what shows the
			// General editor.
			listCategory.Items[0].Selected = true;
		}

		private bool ConfirmDiscardChanges()
		{
			// Writes any unsaved edits into Settings so the comparison sees them. It passes false,
			// unlike the true passed in btnOk_Click and SwitchToPanel, and it ignores the result.
			if (m_currentEditor != null)
				m_currentEditor.SaveConfigVars(false);

			// Comparing the JSON text with an ordinal comparison flags a change in any serialized
			// property, with no field-by-field check.
			string strSettings = JsonConvert.SerializeObject(Settings);
			string strOrigSettings = JsonConvert.SerializeObject(Program.Settings);

			string strInstSettings = JsonConvert.SerializeObject(InstallationSettings);
			string strOrigInstSettings = JsonConvert.SerializeObject(Program.InstallationSettings);

			if (   string.CompareOrdinal(strSettings, strOrigSettings) != 0
				|| string.CompareOrdinal(strInstSettings, strOrigInstSettings) != 0)
			{
				if (m_formLogger.ShowMessageBox(this, "Are you sure to discard the changes?", "Warning",
					 MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Called when the form is about to be closed 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e)
		{
			Shared.SaveFormLocationAndSize(this);

			// Save sets OK before closing, so it skips this prompt. Cancel, Escape and the close
			// box all reach the prompt, and answering No keeps the form open.
			if (DialogResult != DialogResult.OK)
				e.Cancel = !ConfirmDiscardChanges();

			base.OnClosing(e);
		}

		/// <summary>
		/// Disconnect all scales, cameras and ANPR (since these are connected whilst editing)
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Runs whether or not the settings were saved.
			Device.Instance.DisconnectAll();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// If the shown editor's save returns false, the dialog stays open and DialogResult is
			// not set.
			if (m_currentEditor != null && !m_currentEditor.SaveConfigVars(true))
				return;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private bool SwitchToPanel(Categories cat, string title, Image icon)
		{
			// If the shown editor refuses to save, nothing changes and false is returned;
			// listIndex_SelectedIndexChanged then reselects the previous item.
			if (m_currentEditor != null && !m_currentEditor.SaveConfigVars(true))
				return false;

			UserControl ctrl = null;

			switch (cat)
			{
			case Categories.General:
			    // The cached instance keeps its controls between switches. The Legislation editor
			    // gets only InstallationSettings, and the General editor gets both objects.
			    if (m_editorGeneral == null)
			    {
			        m_editorGeneral = new GeneralSettingEditor { Settings = Settings, InstallationSettings = InstallationSettings };
			    }
			    ctrl = m_editorGeneral;
			    break;
            case Categories.Scales:
			    if (m_editorScales == null)
			    {
			        m_editorScales = new ScaleListEditor { Settings = Settings };
			    }
				ctrl = m_editorScales;
				break;
			case Categories.Camera:
			    if (m_editorCamera == null)
			    {
			        m_editorCamera = new CameraListEditor {Settings = Settings};
			    }
				ctrl = m_editorCamera;
				break;
			case Categories.Anpr:
			    if (m_editorAnpr == null)
			    {
			        m_editorAnpr = new AnprSettingEditor {Settings = Settings};
			    }
				ctrl = m_editorAnpr;
				break;
			case Categories.Pos:
			    if (m_editorPos == null)
			    {
			        m_editorPos = new PosListEditor { Settings = Settings };
			    }
				ctrl = m_editorPos;
				break;
			case Categories.Docket:
			    if (m_editorDocket == null)
			    {
			        m_editorDocket = new DocketSettingEditor { Settings = Settings };
			    }
                ctrl = m_editorDocket;
			    break;
			case Categories.Legislation:
			    if (m_editorLegislation == null)
			    {
			        m_editorLegislation = new LegislationSettingEditor {InstallationSettings = InstallationSettings};
			    }
                ctrl = m_editorLegislation;
			    break;
			case Categories.Advanced:
			    if (m_editorAdvanced == null)
			    {
			        m_editorAdvanced = new AdvancedSettingEditor {Settings = Settings};
			    }
                ctrl = m_editorAdvanced;
			    break;
			}

			// Clearing only detaches the previous editor; it stays in its field and is disposed in
			// Dispose.
			panelContent.Controls.Clear();

			if (ctrl != null)
			{
				ctrl.Dock = DockStyle.Fill;
				panelContent.Controls.Add(ctrl);

				// Every editor type above must implement IConfigEditor, or this cast throws.
				m_currentEditor = (IConfigEditor)ctrl;
				
				// Runs on every switch, so a revisited editor reloads its fields from the
				// settings.
				m_currentEditor.LoadConfigVars();
			}

			labTitle.Text = title.ToUpper();
			picIcon.Image = icon;

			return true;
		}

		GeneralSettingEditor m_editorGeneral;
		ScaleListEditor m_editorScales;
		PosListEditor m_editorPos;
		DocketSettingEditor m_editorDocket;
		CameraListEditor m_editorCamera;
		AnprSettingEditor m_editorAnpr;
		LegislationSettingEditor m_editorLegislation;
		AdvancedSettingEditor m_editorAdvanced;
		IConfigEditor m_currentEditor;

		/// <summary>
		/// -1 means no category has been shown yet.
		/// </summary>
		int m_currentSelectedIndex = -1;

		private void listIndex_SelectedIndexChanged(object sender, EventArgs e)
		{
			// ListView can raise this event with no item selected while the selection moves; those
			// calls are ignored.
			if (listCategory.SelectedIndices == null || listCategory.SelectedIndices.Count != 1)
				return;

			int nSelectedIndex = listCategory.SelectedIndices[0];
			// This also stops the reselect at the end of this handler from running the switch a
			// second time.
			if (nSelectedIndex == m_currentSelectedIndex) return;

			ListViewItem item = listCategory.Items[nSelectedIndex];
			// For example, "POS Term." is at index 4, which becomes Categories.Pos, and its
			// ImageIndex of 7 gives the panel's icon.
			if (SwitchToPanel((Categories)nSelectedIndex, item.Text, imageList1.Images[item.ImageIndex]))
			{
				m_currentSelectedIndex = nSelectedIndex;
				return;
			}
			
			if (m_currentSelectedIndex >= 0)
				listCategory.Items[m_currentSelectedIndex].Selected = true;
		}

		void btnSendDiag_Click(object sender, EventArgs e)
		{
			MainForm.ShowSendDiagnoForm();
		}

		void button1_Click(object sender, EventArgs e)
		{
			GLUtils.CrashReporter.TestCrash();
		}

		private IContainer components;
		private Panel panel4;
		private Button btnCancel;
		private Button btnOk;
		private ListView listCategory;
		private ImageList imageList1;
		private Panel panel6;
		private Panel panelContent;
		private PictureBox picIcon;
		private Label labTitle;
		private Button btnSendDiag;
		private Button button1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// components holds imageList1, so its images are released here.
			if (disposing && components != null)
				components.Dispose();

			if (disposing)
			{
				// Cached editors that are not currently shown have no parent, so they are not
				// disposed with the form's control tree.
				foreach (Control editor in new Control[] { m_editorGeneral, m_editorScales, m_editorCamera, m_editorAnpr,
					m_editorPos, m_editorDocket, m_editorLegislation, m_editorAdvanced })
				{
					if (editor != null)
						editor.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The order of items passed to AddRange sets the indices that are cast to Categories. Each
		/// item's image index points into imageList1, so an item added or moved must be matched in
		/// the enum.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ListViewItem itemGeneral = new ListViewItem("General", 0);
			ListViewItem itemScales = new ListViewItem("Scales", 1);
			ListViewItem itemCameras = new ListViewItem("Cameras", 3);
			ListViewItem itemAnpr = new ListViewItem("ANPR", 4);
			ListViewItem itemPos = new ListViewItem("POS Term.", 7);
			ListViewItem itemDocket = new ListViewItem("Docket", 2);
			ListViewItem itemLegislation = new ListViewItem("Legislation", 5);
			ListViewItem itemAdvanced = new ListViewItem("Advanced", 6);
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigEditor));
			panel4 = new Panel();
			button1 = new Button();
			btnSendDiag = new Button();
			btnOk = new Button();
			btnCancel = new Button();
			listCategory = new ListView();
			imageList1 = new ImageList(components);
			panel6 = new Panel();
			panelContent = new Panel();
			picIcon = new PictureBox();
			labTitle = new Label();
			panel4.SuspendLayout();
			panel6.SuspendLayout();
			((ISupportInitialize)picIcon).BeginInit();
			SuspendLayout();
			// 
			// panel4
			// 
			panel4.Controls.Add(button1);
			panel4.Controls.Add(btnSendDiag);
			panel4.Controls.Add(btnOk);
			panel4.Controls.Add(btnCancel);
			panel4.Dock = DockStyle.Bottom;
			panel4.Location = new Point(0, 544);
			panel4.Margin = new Padding(2);
			panel4.Name = "panel4";
			panel4.Padding = new Padding(4);
			panel4.Size = new Size(770, 38);
			panel4.TabIndex = 2;
			// 
			// button1
			// 
			button1.Location = new Point(168, 8);
			button1.Name = "button1";
			button1.Size = new Size(75, 23);
			button1.TabIndex = 3;
			button1.Text = "test";
			button1.UseVisualStyleBackColor = true;
			button1.Visible = false;
			button1.Click += button1_Click;
			// 
			// btnSendDiag
			// 
			btnSendDiag.Dock = DockStyle.Left;
			btnSendDiag.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			btnSendDiag.Location = new Point(4, 4);
			btnSendDiag.Margin = new Padding(2);
			btnSendDiag.Name = "btnSendDiag";
			btnSendDiag.Size = new Size(159, 30);
			btnSendDiag.TabIndex = 2;
			btnSendDiag.Text = "Send diagnostics...";
			btnSendDiag.TextImageRelation = TextImageRelation.ImageBeforeText;
			btnSendDiag.UseVisualStyleBackColor = true;
			btnSendDiag.Click += btnSendDiag_Click;
			// 
			// btnOk
			// 
			btnOk.Dock = DockStyle.Right;
			btnOk.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			btnOk.Image = WeighbridgeModule.Properties.Resources.Save;
			btnOk.Location = new Point(526, 4);
			btnOk.Margin = new Padding(2);
			btnOk.Name = "btnOk";
			btnOk.Size = new Size(140, 30);
			btnOk.TabIndex = 0;
			btnOk.Text = "&Save";
			btnOk.TextAlign = ContentAlignment.MiddleRight;
			btnOk.TextImageRelation = TextImageRelation.ImageBeforeText;
			btnOk.UseVisualStyleBackColor = true;
			btnOk.Click += btnOk_Click;
			// 
			// btnCancel
			// 
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Dock = DockStyle.Right;
			btnCancel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			btnCancel.Location = new Point(666, 4);
			btnCancel.Margin = new Padding(2);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(100, 30);
			btnCancel.TabIndex = 1;
			btnCancel.Text = "&Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += btnCancel_Click;
			// 
			// listCategory
			// 
			listCategory.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			listCategory.Font = new Font("Microsoft Sans Serif", 9.75F);
			listCategory.FullRowSelect = true;
			listCategory.HeaderStyle = ColumnHeaderStyle.None;
			listCategory.HideSelection = false;
			itemGeneral.StateImageIndex = 0;
			itemScales.Checked = true;
			itemScales.StateImageIndex = 1;
			itemCameras.Checked = true;
			itemCameras.StateImageIndex = 3;
			itemAnpr.Checked = true;
			itemAnpr.StateImageIndex = 4;
			itemPos.Checked = true;
			itemPos.StateImageIndex = 7;
			itemDocket.Checked = true;
			itemDocket.StateImageIndex = 2;
			itemLegislation.Checked = true;
			itemLegislation.StateImageIndex = 5;
			itemAdvanced.Checked = true;
			itemAdvanced.StateImageIndex = 6;
			listCategory.Items.AddRange(new[]
			{
				itemGeneral,
				itemScales,
				itemCameras,
				itemAnpr,
				itemPos,
				itemDocket,
				itemLegislation,
				itemAdvanced
			});
			listCategory.LargeImageList = imageList1;
			listCategory.Location = new Point(7, 9);
			listCategory.Margin = new Padding(2);
			listCategory.MultiSelect = false;
			listCategory.Name = "listCategory";
			listCategory.Size = new Size(111, 535);
			listCategory.StateImageList = imageList1;
			listCategory.TabIndex = 0;
			listCategory.TileSize = new Size(100, 50);
			listCategory.UseCompatibleStateImageBehavior = false;
			listCategory.View = View.SmallIcon;
			listCategory.SelectedIndexChanged += listIndex_SelectedIndexChanged;
			// 
			// imageList1
			// 
			imageList1.Images.AddRange(new Image[] { WeighbridgeModule.Properties.Resources.Server, WeighbridgeModule.Properties.Resources.WeightGross, WeighbridgeModule.Properties.Resources.Print, WeighbridgeModule.Properties.Resources.Camera, WeighbridgeModule.Properties.Resources.Camera, WeighbridgeModule.Properties.Resources.File, WeighbridgeModule.Properties.Resources.Settings_24, WeighbridgeModule.Properties.Resources.Key_24 });
			imageList1.TransparentColor = Color.Transparent;
			imageList1.Images.SetKeyName(0, "Server.png");
			imageList1.Images.SetKeyName(1, "Scale.png");
			imageList1.Images.SetKeyName(2, "TicketStatusPrinted.png");
			imageList1.Images.SetKeyName(3, "Slr_Camera.png");
			imageList1.Images.SetKeyName(4, "Anpr.png");
			imageList1.Images.SetKeyName(5, "Legislation.png");
			imageList1.Images.SetKeyName(6, "Settings.png");
			imageList1.Images.SetKeyName(7, "PaymentTerminal.png");
			// 
			// panel6
			// 
			panel6.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			panel6.Controls.Add(panelContent);
			panel6.Controls.Add(picIcon);
			panel6.Controls.Add(labTitle);
			panel6.Location = new Point(122, 9);
			panel6.Margin = new Padding(2);
			panel6.Name = "panel6";
			panel6.Size = new Size(644, 535);
			panel6.TabIndex = 1;
			// 
			// panelContent
			// 
			panelContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			panelContent.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			panelContent.Location = new Point(2, 33);
			panelContent.Margin = new Padding(2);
			panelContent.Name = "panelContent";
			panelContent.Size = new Size(640, 500);
			panelContent.TabIndex = 2;
			// 
			// picIcon
			// 
			picIcon.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			picIcon.BackColor = Color.Gainsboro;
			picIcon.Image = WeighbridgeModule.Properties.Resources.Server;
			picIcon.Location = new Point(612, 2);
			picIcon.Margin = new Padding(2);
			picIcon.Name = "picIcon";
			picIcon.Size = new Size(30, 30);
			picIcon.SizeMode = PictureBoxSizeMode.CenterImage;
			picIcon.TabIndex = 0;
			picIcon.TabStop = false;
			// 
			// labTitle
			// 
			labTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labTitle.BackColor = Color.Gainsboro;
			labTitle.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			labTitle.Location = new Point(4, 2);
			labTitle.Margin = new Padding(2, 3, 2, 3);
			labTitle.Name = "labTitle";
			labTitle.Size = new Size(638, 30);
			labTitle.TabIndex = 1;
			labTitle.Text = "SERVER";
			labTitle.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// ConfigEditor
			// 
			AcceptButton = btnOk;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new Size(770, 582);
			Controls.Add(panel6);
			Controls.Add(listCategory);
			Controls.Add(panel4);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(529, 430);
			Name = "ConfigEditor";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Show;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Settings";
			panel4.ResumeLayout(false);
			panel6.ResumeLayout(false);
			((ISupportInitialize)picIcon).EndInit();
			ResumeLayout(false);
		}
	}
}
