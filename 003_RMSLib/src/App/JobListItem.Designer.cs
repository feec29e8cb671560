namespace RMSLib.App {
    partial class JobListItem {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "StopListItem";
            this.Size = new System.Drawing.Size(395, 141);
            this.ResumeLayout(false);
        }
    }
}
