namespace WeighbridgeModule
{
    partial class ScaleView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labScaleStatus = new System.Windows.Forms.Label();
            this.labScaleWeight = new System.Windows.Forms.Label();
            this.labName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labIndex = new System.Windows.Forms.Label();
            this.labLinkedPrinter = new System.Windows.Forms.Label();
            this.labStatusIcon = new System.Windows.Forms.Label();
            this.labMotion = new System.Windows.Forms.Label();
            this.labTruckIsOn = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labScaleStatus
            // 
            this.labScaleStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labScaleStatus.AutoEllipsis = true;
            this.labScaleStatus.ForeColor = System.Drawing.Color.White;
            this.labScaleStatus.Location = new System.Drawing.Point(30, 26);
            this.labScaleStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labScaleStatus.Name = "labScaleStatus";
            this.labScaleStatus.Size = new System.Drawing.Size(174, 25);
            this.labScaleStatus.TabIndex = 25;
            this.labScaleStatus.Text = "CONNECTED";
            this.labScaleStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labScaleWeight
            // 
            this.labScaleWeight.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labScaleWeight.AutoEllipsis = true;
            this.labScaleWeight.Font = new System.Drawing.Font("Consolas", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labScaleWeight.ForeColor = System.Drawing.Color.GreenYellow;
            this.labScaleWeight.Location = new System.Drawing.Point(28, 47);
            this.labScaleWeight.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labScaleWeight.Name = "labScaleWeight";
            this.labScaleWeight.Size = new System.Drawing.Size(176, 34);
            this.labScaleWeight.TabIndex = 26;
            this.labScaleWeight.Text = "123.4 Kg";
            this.labScaleWeight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labName
            // 
            this.labName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labName.AutoEllipsis = true;
            this.labName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labName.ForeColor = System.Drawing.Color.White;
            this.labName.Location = new System.Drawing.Point(30, -1);
            this.labName.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labName.Name = "labName";
            this.labName.Size = new System.Drawing.Size(174, 26);
            this.labName.TabIndex = 27;
            this.labName.Text = "Scale 1";
            this.labName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.AutoEllipsis = true;
            this.label1.BackColor = System.Drawing.Color.Gainsboro;
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(2, 81);
            this.label1.TabIndex = 28;
            this.label1.Text = "CONNECTED";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labIndex
            // 
            this.labIndex.BackColor = System.Drawing.Color.Gainsboro;
            this.labIndex.ForeColor = System.Drawing.Color.DimGray;
            this.labIndex.Location = new System.Drawing.Point(2, 0);
            this.labIndex.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labIndex.Name = "labIndex";
            this.labIndex.Size = new System.Drawing.Size(25, 25);
            this.labIndex.TabIndex = 29;
            this.labIndex.Text = "3";
            this.labIndex.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labLinkedPrinter
            // 
            this.labLinkedPrinter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labLinkedPrinter.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labLinkedPrinter.ForeColor = System.Drawing.Color.DimGray;
            this.labLinkedPrinter.Image = global::WeighbridgeModule.Properties.Resources.Printer;
            this.labLinkedPrinter.Location = new System.Drawing.Point(178, 0);
            this.labLinkedPrinter.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labLinkedPrinter.Name = "labLinkedPrinter";
            this.labLinkedPrinter.Size = new System.Drawing.Size(20, 26);
            this.labLinkedPrinter.TabIndex = 37;
            this.labLinkedPrinter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labStatusIcon
            // 
            this.labStatusIcon.ForeColor = System.Drawing.Color.DimGray;
            this.labStatusIcon.Image = global::WeighbridgeModule.Properties.Resources.DeviceConnected;
            this.labStatusIcon.Location = new System.Drawing.Point(6, 26);
            this.labStatusIcon.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labStatusIcon.Name = "labStatusIcon";
            this.labStatusIcon.Size = new System.Drawing.Size(25, 25);
            this.labStatusIcon.TabIndex = 36;
            this.labStatusIcon.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labMotion
            // 
            this.labMotion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.labMotion.Font = new System.Drawing.Font("Consolas", 18F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labMotion.ForeColor = System.Drawing.Color.Orange;
            this.labMotion.Location = new System.Drawing.Point(4, 47);
            this.labMotion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labMotion.Name = "labMotion";
            this.labMotion.Size = new System.Drawing.Size(27, 34);
            this.labMotion.TabIndex = 38;
            this.labMotion.Text = "≈";
            this.labMotion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labMotion.UseMnemonic = false;
            // 
            // labTruckIsOn
            // 
            this.labTruckIsOn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labTruckIsOn.ForeColor = System.Drawing.Color.White;
            this.labTruckIsOn.Location = new System.Drawing.Point(169, 26);
            this.labTruckIsOn.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labTruckIsOn.Name = "labTruckIsOn";
            this.labTruckIsOn.Size = new System.Drawing.Size(29, 25);
            this.labTruckIsOn.TabIndex = 39;
            this.labTruckIsOn.Text = "ON";
            this.labTruckIsOn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labTruckIsOn.Visible = false;
            // 
            // ScaleView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.MidnightBlue;
            this.Controls.Add(this.labTruckIsOn);
            this.Controls.Add(this.labMotion);
            this.Controls.Add(this.labLinkedPrinter);
            this.Controls.Add(this.labStatusIcon);
            this.Controls.Add(this.labIndex);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labName);
            this.Controls.Add(this.labScaleStatus);
            this.Controls.Add(this.labScaleWeight);
            this.Name = "ScaleView";
            this.Size = new System.Drawing.Size(204, 81);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labScaleStatus;
        private System.Windows.Forms.Label labScaleWeight;
        private System.Windows.Forms.Label labName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labIndex;
        private System.Windows.Forms.Label labStatusIcon;
        private System.Windows.Forms.Label labLinkedPrinter;
        private System.Windows.Forms.Label labMotion;
        private System.Windows.Forms.Label labTruckIsOn;
    }
}
