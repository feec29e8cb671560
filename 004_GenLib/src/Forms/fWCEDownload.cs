/*
 * A maximised progress screen for an application upgrade download. The constructor subscribes to
 * piDownload.UpdateProgress, and each report sets the progress bar directly. The labels and bar
 * are re-centred whenever the form's size changes, including the maximise at start.
 */
using System;
using GenLib.ElvoRix;

// Form
namespace GenLib.Forms
{
	public class fWCEDownload : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label lblTitle;
		public System.Windows.Forms.Label lblDownloading;
		public System.Windows.Forms.Label lblDownloadFile;
		private System.Windows.Forms.ProgressBar prbLoading;

		public fWCEDownload()
		{
			InitializeComponent();
			piDownload.UpdateProgress += new GenLib.ElvoRix.piDownload.UpdateProgressDelegate(piDownload_UpdateProgress);
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
		}

		protected override void OnSizeChanged(System.EventArgs e)
		{
			// Runs after the base handling so centring uses the new form width.
			base.OnSizeChanged (e);
			GenLib.Utils.UI.CenterControlHorizontal(this, lblDownloadFile);
			GenLib.Utils.UI.CenterControlHorizontal(this, lblTitle);
			GenLib.Utils.UI.CenterControlHorizontal(this, lblDownloading);
			GenLib.Utils.UI.CenterControlHorizontal(this, prbLoading);
		}

		public void SetText(string psTitle, string psDownloadFile)
		{
			lblTitle.Text = psTitle;
			lblDownloadFile.Text = psDownloadFile;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
				piDownload.UpdateProgress -= new GenLib.ElvoRix.piDownload.UpdateProgressDelegate(piDownload_UpdateProgress);
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.prbLoading = new System.Windows.Forms.ProgressBar();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblDownloading = new System.Windows.Forms.Label();
			this.lblDownloadFile = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// prbLoading
			// 
			this.prbLoading.BackColor = System.Drawing.SystemColors.Control;
			this.prbLoading.Location = new System.Drawing.Point(48, 352);
			this.prbLoading.Maximum = 10;
			this.prbLoading.Name = "prbLoading";
			this.prbLoading.Size = new System.Drawing.Size(540, 24);
			this.prbLoading.Step = 0;
			this.prbLoading.TabIndex = 3;
			this.prbLoading.Text = "0%";
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(88, 40);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(456, 48);
			this.lblTitle.TabIndex = 2;
			this.lblTitle.Text = "Upgrading to Version #35.4.3.23";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblDownloading
			// 
			this.lblDownloading.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.lblDownloading.Location = new System.Drawing.Point(48, 326);
			this.lblDownloading.Name = "lblDownloading";
			this.lblDownloading.Size = new System.Drawing.Size(544, 24);
			this.lblDownloading.TabIndex = 1;
			this.lblDownloading.Text = "Progress...";
			// 
			// lblDownloadFile
			// 
			this.lblDownloadFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.lblDownloadFile.Location = new System.Drawing.Point(96, 184);
			this.lblDownloadFile.Name = "lblDownloadFile";
			this.lblDownloadFile.Size = new System.Drawing.Size(456, 48);
			this.lblDownloadFile.TabIndex = 0;
			this.lblDownloadFile.Text = "Downloading file RMSMRL_5_12_2-30.CAB";
			this.lblDownloadFile.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// fWCEDownload
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(622, 262);
			this.ControlBox = false;
			this.Controls.Add(this.lblDownloadFile);
			this.Controls.Add(this.lblDownloading);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.prbLoading);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "fWCEDownload";
			this.Text = "UPGRADE APPLICATION";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);

		}

		private void piDownload_UpdateProgress(int piProgress)
		{
			// The value must lie between 0 and Maximum, 10 as designed, or ProgressBar throws; a
			// report of 5 shows half full, and Refresh repaints at once.
			prbLoading.Value = piProgress;
			prbLoading.Refresh();
		}
	}
}
