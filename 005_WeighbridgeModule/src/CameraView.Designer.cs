using WeighbridgeModule.Properties;

namespace WeighbridgeModule
{
    partial class CameraView
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.labName = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelTools = new System.Windows.Forms.Panel();
            this.btnTakePhoto = new System.Windows.Forms.Button();
            this.labIndex = new System.Windows.Forms.Label();
            this.panelTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // labName
            // 
            this.labName.AutoEllipsis = true;
            this.labName.BackColor = System.Drawing.Color.SteelBlue;
            this.labName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labName.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labName.ForeColor = System.Drawing.Color.White;
            this.labName.Location = new System.Drawing.Point(22, 0);
            this.labName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labName.Name = "labName";
            this.labName.Size = new System.Drawing.Size(191, 30);
            this.labName.TabIndex = 31;
            this.labName.Text = "Test Camera #1";
            this.labName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 30);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(213, 152);
            this.panel1.TabIndex = 34;
            this.panel1.DoubleClick += new System.EventHandler(this.panel1_DoubleClick);
            // 
            // panelTools
            // 
            this.panelTools.Controls.Add(this.btnTakePhoto);
            this.panelTools.Controls.Add(this.labName);
            this.panelTools.Controls.Add(this.labIndex);
            this.panelTools.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTools.Location = new System.Drawing.Point(0, 0);
            this.panelTools.Margin = new System.Windows.Forms.Padding(2);
            this.panelTools.Name = "panelTools";
            this.panelTools.Size = new System.Drawing.Size(213, 30);
            this.panelTools.TabIndex = 39;
            // 
            // btnTakePhoto
            // 
            this.btnTakePhoto.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnTakePhoto.Image = Resources.Camera;
            this.btnTakePhoto.Location = new System.Drawing.Point(137, 0);
            this.btnTakePhoto.Margin = new System.Windows.Forms.Padding(2);
            this.btnTakePhoto.Name = "btnTakePhoto";
            this.btnTakePhoto.Size = new System.Drawing.Size(76, 30);
            this.btnTakePhoto.TabIndex = 36;
            this.btnTakePhoto.Text = "Take";
            this.btnTakePhoto.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnTakePhoto.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnTakePhoto.UseVisualStyleBackColor = true;
            this.btnTakePhoto.Click += new System.EventHandler(this.btnTakePhoto_Click);
            // 
            // labIndex
            // 
            this.labIndex.BackColor = System.Drawing.Color.Gainsboro;
            this.labIndex.Dock = System.Windows.Forms.DockStyle.Left;
            this.labIndex.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labIndex.ForeColor = System.Drawing.Color.DimGray;
            this.labIndex.Image = Resources.Checkmark2;
            this.labIndex.Location = new System.Drawing.Point(0, 0);
            this.labIndex.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labIndex.Name = "labIndex";
            this.labIndex.Size = new System.Drawing.Size(22, 30);
            this.labIndex.TabIndex = 33;
            this.labIndex.Text = "3";
            this.labIndex.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CameraView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelTools);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "CameraView";
            this.Size = new System.Drawing.Size(213, 182);
            this.panelTools.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labIndex;
        private System.Windows.Forms.Label labName;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panelTools;
        private System.Windows.Forms.Button btnTakePhoto;
    }
}
