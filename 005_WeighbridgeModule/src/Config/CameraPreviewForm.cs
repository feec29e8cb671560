/*
 * Shows a live preview for one CameraSettings and lets the user take a photo from it for number
 * plate reading. The caller must set Settings before showing the form. OnLoad uses Settings to get
 * a camera from Device.Instance and attach it to the view. OnClosed uses its DevicePath to
 * disconnect that camera again. The window's position and size are restored on construction and
 * saved on closing.
 */
namespace WeighbridgeModule.Config
{
    using System;
    using System.Windows.Forms;
    using GenLib.Camera;
    using GenLib.Utils;

    public class CameraPreviewForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Button btnCancel;
        private CameraView cameraView1;

        public CameraPreviewForm()
        {
            this.InitializeComponent();
            Shared.RestoreFormLocationAndSize(this);
        }

        public CameraSettings Settings { get; set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Shared.SaveFormLocationAndSize(this);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disconnects by DevicePath, so Settings must still describe the camera that OnLoad
            // attached.
            Device.Instance.DisconnectCamera(this.Settings.DevicePath);
            this.cameraView1.Dispose();

            base.OnClosed(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var _camera = Device.Instance.CreateOrGetCamera(this.Settings);
            this.cameraView1.Settings = Settings;
            this.cameraView1.Camera = _camera;
            this.cameraView1.Selectable = false;
            this.cameraView1.ShowTakeButton = true;
            this.cameraView1.TakePhotoClicked += new EventHandler(this.CameraView1_TakePhotoClicked);
            this.cameraView1.UpdateView();
        }

        /// <summary>
        /// Opens a modal AnprForm, owned by this preview, for the camera of the view that raised
        /// the click.
        /// </summary>
        private void CameraView1_TakePhotoClicked(object sender, EventArgs e)
        {
            var c = sender as CameraView;
            var dlg = new AnprForm()
            {
                Camera = c.Camera,
            };

            dlg.ShowDialog(this);
            dlg.Dispose();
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
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.cameraView1 = new CameraView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // panel1
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 532);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(12, 11, 12, 11);
            this.panel1.Size = new System.Drawing.Size(672, 74);
            this.panel1.TabIndex = 9;

            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Dock = DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(478, 11);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(182, 52);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Close";
            this.btnCancel.UseVisualStyleBackColor = true;

            // cameraView1
            this.cameraView1.BackColor = System.Drawing.Color.Gray;
            this.cameraView1.Camera = null;
            this.cameraView1.Dock = DockStyle.Fill;
            this.cameraView1.Location = new System.Drawing.Point(0, 0);
            this.cameraView1.Name = "cameraView1";
            this.cameraView1.Selectable = true;
            this.cameraView1.Selected = true;
            this.cameraView1.Settings = null;
            this.cameraView1.ShowCameraVideo = false;
            this.cameraView1.ShowTakeButton = false;
            this.cameraView1.Size = new System.Drawing.Size(672, 532);
            this.cameraView1.TabIndex = 10;

            // CameraPreviewForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(672, 606);
            this.Controls.Add(this.cameraView1);
            this.Controls.Add(this.panel1);
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CameraPreviewForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Camera Preview";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
