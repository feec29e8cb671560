namespace RMSLib.AppUI.Checklist
{
    partial class CheckItemControl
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
            this.labIndex = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labLabel = new System.Windows.Forms.Label();
            this.labAnswer = new System.Windows.Forms.Label();
            this.picCheckbox = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCheckbox)).BeginInit();
            this.SuspendLayout();
            // 
            // labIndex
            // 
            this.labIndex.Dock = System.Windows.Forms.DockStyle.Left;
            this.labIndex.Font = new System.Drawing.Font("Tahoma", 13.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labIndex.ForeColor = System.Drawing.Color.Gray;
            this.labIndex.Location = new System.Drawing.Point(2, 2);
            this.labIndex.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labIndex.Name = "labIndex";
            this.labIndex.Size = new System.Drawing.Size(44, 70);
            this.labIndex.TabIndex = 3;
            this.labIndex.Text = "99";
            this.labIndex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labAnswer);
            this.panel1.Controls.Add(this.labLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(46, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(502, 70);
            this.panel1.TabIndex = 4;
            // 
            // labLabel
            // 
            this.labLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labLabel.Location = new System.Drawing.Point(0, 0);
            this.labLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labLabel.Name = "labLabel";
            this.labLabel.Size = new System.Drawing.Size(502, 70);
            this.labLabel.TabIndex = 2;
            this.labLabel.Text = "Please check this item.";
            this.labLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.labLabel_MouseDown);
            this.labLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.labLabel_MouseUp);
            // 
            // labAnswer
            // 
            this.labAnswer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labAnswer.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labAnswer.Location = new System.Drawing.Point(0, 47);
            this.labAnswer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labAnswer.Name = "labAnswer";
            this.labAnswer.Size = new System.Drawing.Size(502, 23);
            this.labAnswer.TabIndex = 3;
            this.labAnswer.Text = "Please select an option.";
            this.labAnswer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picCheckbox
            // 
            this.picCheckbox.Dock = System.Windows.Forms.DockStyle.Right;
            this.picCheckbox.Image = global::RMSLib.Properties.Resources.CheckboxChecked;
            this.picCheckbox.Location = new System.Drawing.Point(548, 2);
            this.picCheckbox.Name = "picCheckbox";
            this.picCheckbox.Size = new System.Drawing.Size(61, 70);
            this.picCheckbox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picCheckbox.TabIndex = 2;
            this.picCheckbox.TabStop = false;
            this.picCheckbox.Click += new System.EventHandler(this.picCheckbox_Click);
            // 
            // CheckItemControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labIndex);
            this.Controls.Add(this.picCheckbox);
            this.Name = "SimpleCheckItemControl";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Size = new System.Drawing.Size(611, 74);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picCheckbox)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox picCheckbox;
        private System.Windows.Forms.Label labIndex;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labLabel;
        private System.Windows.Forms.Label labAnswer;
    }
}
