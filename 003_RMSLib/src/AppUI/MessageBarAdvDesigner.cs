/*
 * Designer layout for the message bar: a black, fill-docked status strip with a spring label for
 * the active message and a right-aligned "RMS" drop-down holding Jobs, Fuel Stops, Tips, Tools
 * (Report, Diagnostics) and Exit. A timer, enabled from the start, ticks every 500 ms into
 * timer1_Tick.
 */
namespace RMSLib.AppUI
{
    partial class MessageBarAdv
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBarAdv));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.labActiveMsg = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnSystem = new System.Windows.Forms.ToolStripDropDownButton();
            this.jobsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fuelStopsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tipsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diagnosticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackColor = System.Drawing.Color.Black;
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labActiveMsg,
            this.btnSystem});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStrip1.Size = new System.Drawing.Size(651, 47);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // labActiveMsg
            // 
            this.labActiveMsg.BackColor = System.Drawing.Color.Transparent;
            this.labActiveMsg.Font = new System.Drawing.Font("Segoe UI Semibold", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labActiveMsg.ForeColor = System.Drawing.SystemColors.Control;
            this.labActiveMsg.Image = global::RMSLib.Properties.Resources.Gnome_Emblem_Important_32;
            this.labActiveMsg.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labActiveMsg.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.labActiveMsg.Name = "labActiveMsg";
            this.labActiveMsg.Size = new System.Drawing.Size(539, 42);
            this.labActiveMsg.Spring = true;
            this.labActiveMsg.Text = "toolStripStatusLabel1";
            this.labActiveMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSystem
            // 
            this.btnSystem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnSystem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.jobsToolStripMenuItem,
            this.fuelStopsToolStripMenuItem,
            this.tipsToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolsToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.btnSystem.Font = new System.Drawing.Font("Arial Rounded MT Bold", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSystem.ForeColor = System.Drawing.Color.DarkOrange;
            this.btnSystem.Image = ((System.Drawing.Image)(resources.GetObject("btnSystem.Image")));
            this.btnSystem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSystem.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSystem.Name = "btnSystem";
            this.btnSystem.Size = new System.Drawing.Size(66, 45);
            this.btnSystem.Text = "RMS";
            this.btnSystem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // jobsToolStripMenuItem
            // 
            this.jobsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.jobsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("jobsToolStripMenuItem.Image")));
            this.jobsToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.jobsToolStripMenuItem.Name = "jobsToolStripMenuItem";
            this.jobsToolStripMenuItem.Size = new System.Drawing.Size(190, 38);
            this.jobsToolStripMenuItem.Text = "Jobs";
            // 
            // fuelStopsToolStripMenuItem
            // 
            this.fuelStopsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fuelStopsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fuelStopsToolStripMenuItem.Image")));
            this.fuelStopsToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.fuelStopsToolStripMenuItem.Name = "fuelStopsToolStripMenuItem";
            this.fuelStopsToolStripMenuItem.Size = new System.Drawing.Size(190, 38);
            this.fuelStopsToolStripMenuItem.Text = "Fuel Stops";
            // 
            // tipsToolStripMenuItem
            // 
            this.tipsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tipsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("tipsToolStripMenuItem.Image")));
            this.tipsToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tipsToolStripMenuItem.Name = "tipsToolStripMenuItem";
            this.tipsToolStripMenuItem.Size = new System.Drawing.Size(190, 38);
            this.tipsToolStripMenuItem.Text = "Tips";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(187, 6);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reportToolStripMenuItem,
            this.diagnosticsToolStripMenuItem});
            this.toolsToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(190, 38);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // reportToolStripMenuItem
            // 
            this.reportToolStripMenuItem.Name = "reportToolStripMenuItem";
            this.reportToolStripMenuItem.Size = new System.Drawing.Size(202, 38);
            this.reportToolStripMenuItem.Text = "Report";
            // 
            // diagnosticsToolStripMenuItem
            // 
            this.diagnosticsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("diagnosticsToolStripMenuItem.Image")));
            this.diagnosticsToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.diagnosticsToolStripMenuItem.Name = "diagnosticsToolStripMenuItem";
            this.diagnosticsToolStripMenuItem.Size = new System.Drawing.Size(202, 38);
            this.diagnosticsToolStripMenuItem.Text = "Diagnostics";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.exitToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exitToolStripMenuItem.Image")));
            this.exitToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(190, 38);
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MessageBarAdv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.statusStrip1);
            this.Name = "MessageBarAdv";
            this.Size = new System.Drawing.Size(651, 47);
            this.BackColorChanged += new System.EventHandler(this.MessageBarAdv_BackColorChanged);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel labActiveMsg;
        /// <summary>
        /// Created in components, so disposing that container also disposes the timer.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripDropDownButton btnSystem;
        private System.Windows.Forms.ToolStripMenuItem jobsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fuelStopsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tipsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem reportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem diagnosticsToolStripMenuItem;
    }
}
