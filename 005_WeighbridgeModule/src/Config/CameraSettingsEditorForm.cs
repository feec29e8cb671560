/*
 * Edits one CameraSettings in a dialog. OnLoad fills the controls from CameraSetting, creating an
 * empty one if none was given, and lists the local cameras found on this machine. Save and Test
 * both run SaveSettings, which builds a new CameraSettings from the controls, validates it and
 * rejects a device path already used by an entry in Settings.Cameras. Save then closes with OK,
 * while Test opens CameraPreviewForm on the built settings. The two radio buttons share one
 * handler that enables only the controls of the chosen camera kind.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using GenLib.Camera;
    using GenLib.Utils;

    public class CameraSettingsEditorForm : Form
    {
        /// <summary>
        /// Local cameras in the same order as the combo box items, so the combo's SelectedIndex
        /// indexes straight into this list.
        /// </summary>
        private List<CameraInfo> m_localCameras;
        private System.ComponentModel.IContainer components;
        private TextBox txtName;
        private Label label6;
        private Panel panel1;
        private Button btnCancel;
        private Button btnSave;
        private CheckBox chkEnabled;
        private RadioButton radLocalCamera;
        private RadioButton radIpCamera;
        private TextBox txtIpCamUri;
        private TextBox txtIpCamUsername;
        private TextBox txtIpCamPassword;
        private Label label1;
        private Label label3;
        private ComboBox cmbLocalCameras;
        private Button btnTest;

        public CameraSettingsEditorForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be set before Save or Test, since SaveSettings searches its Cameras list for
        /// duplicates.
        /// </summary>
        public Settings Settings { get; internal set; }

        public CameraSettings CameraSetting { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.CameraSetting == null)
            {
                this.CameraSetting = new CameraSettings();
            }

            var cameraSetting = this.CameraSetting;
            this.txtName.Text = cameraSetting.DisplayName;
            this.chkEnabled.Checked = cameraSetting.Enabled;

            this.cmbLocalCameras.Items.Clear();
            m_localCameras = Camera.GetLocalCameraList();
            int localIndex = -1;
            for (int i = 0; i < m_localCameras.Count; i++)
            {
                var cam = m_localCameras[i];
                this.cmbLocalCameras.Items.Add(cam.DeviceName);
                // Matches the stored camera by DevicePath. If no local device matches, the combo
                // box stays unselected; if several match, the last one wins.
                if (cam.DevicePath == cameraSetting.DevicePath)
                {
                    localIndex = i;
                }
            }

            if (localIndex >= 0)
            {
                this.cmbLocalCameras.SelectedIndex = localIndex;
            }

            // For IP cameras DevicePath holds the address, so the address box is filled only in
            // that case.
            this.txtIpCamUri.Text = cameraSetting.IsIpCamera ? cameraSetting.DevicePath : string.Empty;
            this.txtIpCamUsername.Text = cameraSetting.Username;
            this.txtIpCamPassword.Text = cameraSetting.Password;
            // Setting the radio buttons raises radLocalCamera_CheckedChanged, which enables the
            // controls for the stored camera kind.
            this.radLocalCamera.Checked = !cameraSetting.IsIpCamera;
            this.radIpCamera.Checked = cameraSetting.IsIpCamera;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            CameraSettings cameraSetting;
            string error = this.SaveSettings(out cameraSetting);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            General.OverwriteFieldValues(cameraSetting, this.CameraSetting);

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Returns an error message, or null on success. newSettings is filled in either way, so
        /// callers must check the message before using it.
        /// </summary>
        private string SaveSettings(out CameraSettings newSettings)
        {
            newSettings = new CameraSettings();
            newSettings.DisplayName = this.txtName.Text;
            newSettings.Enabled = this.chkEnabled.Checked;
            newSettings.IsIpCamera = this.radIpCamera.Checked;

            if (newSettings.IsIpCamera)
            {
                newSettings.DevicePath = this.txtIpCamUri.Text.Trim();
                newSettings.DeviceName = string.Format("IP Camera \"{0}\"", newSettings.DevicePath);
                if (string.IsNullOrEmpty(newSettings.DevicePath))
                {
                    return "Please input the network address of the IP Camera.";
                }
            }
            else
            {
                var localIndex = this.cmbLocalCameras.SelectedIndex;
                // SelectedIndex is -1 when nothing is chosen; the upper bound keeps the index
                // inside the list read in OnLoad.
                if (localIndex < 0 || localIndex > m_localCameras.Count - 1)
                {
                    return "Please select one of the Local Cameras.";
                }

                newSettings.DevicePath = m_localCameras[localIndex].DevicePath;
                newSettings.DeviceName = m_localCameras[localIndex].DeviceName;
            }

            // User name and password are taken for both camera kinds; only the user name is
            // trimmed.
            newSettings.Username = this.txtIpCamUsername.Text.Trim();
            newSettings.Password = this.txtIpCamPassword.Text;

            // Runs only when the path differs from the one being edited, so re-saving a camera
            // under its own path cannot match itself. For a new camera the old path is null, so
            // the check always runs. The comparison is ordinal and case-sensitive.
            if (!string.Equals(newSettings.DevicePath, CameraSetting.DevicePath))
            {
                string devPath = newSettings.DevicePath;
                var item = this.Settings.Cameras.Find(e => string.Equals(e.DevicePath, devPath));
                if (item != null)
                {
                    return "This camera is already in the list. Please select another Local Camera or change the URL of the IP Camera";
                }
            }

            // Reached only after every check passes; copies the new values into CameraSetting.
            General.OverwriteFieldValues(newSettings, this.CameraSetting);
            return null;
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Writes the name into CameraSetting as it is typed, ahead of SaveSettings.
            this.CameraSetting.DisplayName = this.txtName.Text;
        }

        private void cmbLocalCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void radLocalCamera_CheckedChanged(object sender, EventArgs e)
        {
            // Handles CheckedChanged of both radio buttons, so it runs when either one changes.
            this.cmbLocalCameras.Enabled = this.radLocalCamera.Checked;
            this.txtIpCamUri.Enabled = this.radIpCamera.Checked;
            this.txtIpCamUsername.Enabled = this.radIpCamera.Checked;
            this.txtIpCamPassword.Enabled = this.radIpCamera.Checked;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            CameraSettings cameraSettings;
            string error = this.SaveSettings(out cameraSettings);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The preview uses the newly built settings, so the camera can be tried before the
            // dialog is closed with Ok.
            using (var dlg = new CameraPreviewForm() { Settings = cameraSettings })
                dlg.ShowDialog(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtName = new TextBox();
            this.label6 = new Label();
            this.panel1 = new Panel();
            this.btnTest = new Button();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.chkEnabled = new CheckBox();
            this.radLocalCamera = new RadioButton();
            this.radIpCamera = new RadioButton();
            this.txtIpCamUri = new TextBox();
            this.txtIpCamUsername = new TextBox();
            this.txtIpCamPassword = new TextBox();
            this.label1 = new Label();
            this.label3 = new Label();
            this.cmbLocalCameras = new ComboBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // txtName
            this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtName.Location = new System.Drawing.Point(112, 30);
            this.txtName.MaxLength = 100;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(396, 20);
            this.txtName.TabIndex = 3;
            this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);

            // label6
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 32);
            this.label6.Margin = new Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Display &Name:";

            // panel1
            this.panel1.Controls.Add(this.btnTest);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 153);
            this.panel1.Margin = new Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(8, 7, 8, 7);
            this.panel1.Size = new System.Drawing.Size(517, 48);
            this.panel1.TabIndex = 8;

            // btnTest
            this.btnTest.Dock = DockStyle.Left;
            this.btnTest.Location = new System.Drawing.Point(8, 7);
            this.btnTest.Margin = new Padding(2);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(112, 34);
            this.btnTest.TabIndex = 17;
            this.btnTest.Text = "Test...";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);

            // btnSave
            this.btnSave.Dock = DockStyle.Right;
            this.btnSave.Location = new System.Drawing.Point(284, 7);
            this.btnSave.Margin = new Padding(2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(150, 34);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "&Ok";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Dock = DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(434, 7);
            this.btnCancel.Margin = new Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 34);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            // chkEnabled
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Location = new System.Drawing.Point(13, 9);
            this.chkEnabled.Margin = new Padding(2);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new System.Drawing.Size(65, 17);
            this.chkEnabled.TabIndex = 4;
            this.chkEnabled.Text = "&Enabled";
            this.chkEnabled.UseVisualStyleBackColor = true;

            // radLocalCamera
            this.radLocalCamera.AutoSize = true;
            this.radLocalCamera.Location = new System.Drawing.Point(14, 56);
            this.radLocalCamera.Margin = new Padding(2);
            this.radLocalCamera.Name = "radLocalCamera";
            this.radLocalCamera.Size = new System.Drawing.Size(96, 17);
            this.radLocalCamera.TabIndex = 9;
            this.radLocalCamera.TabStop = true;
            this.radLocalCamera.Text = "Local Camera: ";
            this.radLocalCamera.UseVisualStyleBackColor = true;
            this.radLocalCamera.CheckedChanged += new EventHandler(this.radLocalCamera_CheckedChanged);

            // radIpCamera
            this.radIpCamera.AutoSize = true;
            this.radIpCamera.Location = new System.Drawing.Point(14, 82);
            this.radIpCamera.Margin = new Padding(2);
            this.radIpCamera.Name = "radIpCamera";
            this.radIpCamera.Size = new System.Drawing.Size(77, 17);
            this.radIpCamera.TabIndex = 10;
            this.radIpCamera.TabStop = true;
            this.radIpCamera.Text = "IP Camera:";
            this.radIpCamera.UseVisualStyleBackColor = true;
            this.radIpCamera.CheckedChanged += new EventHandler(this.radLocalCamera_CheckedChanged);

            // txtIpCamUri
            this.txtIpCamUri.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtIpCamUri.Location = new System.Drawing.Point(112, 81);
            this.txtIpCamUri.MaxLength = 100;
            this.txtIpCamUri.Name = "txtIpCamUri";
            this.txtIpCamUri.Size = new System.Drawing.Size(396, 20);
            this.txtIpCamUri.TabIndex = 11;

            // txtIpCamUsername
            this.txtIpCamUsername.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtIpCamUsername.Location = new System.Drawing.Point(112, 106);
            this.txtIpCamUsername.MaxLength = 100;
            this.txtIpCamUsername.Name = "txtIpCamUsername";
            this.txtIpCamUsername.Size = new System.Drawing.Size(203, 20);
            this.txtIpCamUsername.TabIndex = 12;

            // txtIpCamPassword
            this.txtIpCamPassword.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtIpCamPassword.Location = new System.Drawing.Point(406, 106);
            this.txtIpCamPassword.MaxLength = 100;
            this.txtIpCamPassword.Name = "txtIpCamPassword";
            this.txtIpCamPassword.Size = new System.Drawing.Size(102, 20);
            this.txtIpCamPassword.TabIndex = 13;
            this.txtIpCamPassword.UseSystemPasswordChar = true;

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 108);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "User name:";

            // label3
            this.label3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(344, 108);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Password:";

            // cmbLocalCameras
            this.cmbLocalCameras.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbLocalCameras.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLocalCameras.FormattingEnabled = true;
            this.cmbLocalCameras.Location = new System.Drawing.Point(112, 55);
            this.cmbLocalCameras.Margin = new Padding(2);
            this.cmbLocalCameras.Name = "cmbLocalCameras";
            this.cmbLocalCameras.Size = new System.Drawing.Size(396, 21);
            this.cmbLocalCameras.TabIndex = 16;
            this.cmbLocalCameras.SelectedIndexChanged += new EventHandler(this.cmbLocalCameras_SelectedIndexChanged);

            // CameraSettingsEditorForm
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(517, 201);
            this.Controls.Add(this.cmbLocalCameras);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtIpCamPassword);
            this.Controls.Add(this.txtIpCamUsername);
            this.Controls.Add(this.txtIpCamUri);
            this.Controls.Add(this.radIpCamera);
            this.Controls.Add(this.radLocalCamera);
            this.Controls.Add(this.chkEnabled);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label6);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(417, 240);
            this.Name = "CameraSettingsEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Camera Settings";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
