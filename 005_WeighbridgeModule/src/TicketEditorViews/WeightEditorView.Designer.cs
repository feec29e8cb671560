namespace WeighbridgeModule.TicketEditorViews 
{
    partial class WeightEditorView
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
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeighbridgeModule.TicketEditorViews.WeightEditorView));
          this.panel2 = new System.Windows.Forms.Panel();
          this.labMaxWeight = new System.Windows.Forms.Label();
          this.btnTareWeight = new System.Windows.Forms.Button();
          this.btnModifyWeightOut = new System.Windows.Forms.Button();
          this.btnModifyWeightIn = new System.Windows.Forms.Button();
          this.txtWeightIn = new System.Windows.Forms.Label();
          this.labScaleIn = new System.Windows.Forms.Label();
          this.labScaleOut = new System.Windows.Forms.Label();
          this.labNetWeight = new System.Windows.Forms.Label();
          this.labWeightIn = new System.Windows.Forms.Label();
          this.btnUpdateWeightIn = new System.Windows.Forms.Button();
          this.label14 = new System.Windows.Forms.Label();
          this.btnUpdateWeightOut = new System.Windows.Forms.Button();
          this.labWeightOut = new System.Windows.Forms.Label();
          this.txtWeightOut = new System.Windows.Forms.Label();
          this.labWeightOutManual = new System.Windows.Forms.Label();
          this.labWeightInManual = new System.Windows.Forms.Label();
          this.labSchWeight = new System.Windows.Forms.Label();
          this.labSchWeightTitle = new System.Windows.Forms.Label();
          this.labTolerance = new System.Windows.Forms.Label();
          this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
          this.labTrailerWeight = new System.Windows.Forms.Label();
          this.panel1 = new System.Windows.Forms.Panel();
          this.labTruckWeight = new System.Windows.Forms.Label();
          this.labEqualSign = new System.Windows.Forms.Label();
          this.label5 = new System.Windows.Forms.Label();
          this.labCombinedNetWeight = new System.Windows.Forms.Label();
          this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
          this.multiScaleView1 = new WeighbridgeModule.TicketEditorViews.MultiScaleView();
          this.panel2.SuspendLayout();
          this.panel1.SuspendLayout();
          this.SuspendLayout();
          // 
          // panel2
          // 
          this.panel2.Controls.Add(this.labNetWeight);
          this.panel2.Controls.Add(this.labMaxWeight);
          this.panel2.Controls.Add(this.btnTareWeight);
          this.panel2.Controls.Add(this.btnModifyWeightOut);
          this.panel2.Controls.Add(this.btnModifyWeightIn);
          this.panel2.Controls.Add(this.txtWeightIn);
          this.panel2.Controls.Add(this.labScaleIn);
          this.panel2.Controls.Add(this.labScaleOut);
          this.panel2.Controls.Add(this.labWeightIn);
          this.panel2.Controls.Add(this.btnUpdateWeightIn);
          this.panel2.Controls.Add(this.label14);
          this.panel2.Controls.Add(this.btnUpdateWeightOut);
          this.panel2.Controls.Add(this.labWeightOut);
          this.panel2.Controls.Add(this.txtWeightOut);
          this.panel2.Controls.Add(this.labWeightOutManual);
          this.panel2.Controls.Add(this.labWeightInManual);
          this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
          this.panel2.Location = new System.Drawing.Point(0, 80);
          this.panel2.Margin = new System.Windows.Forms.Padding(2);
          this.panel2.Name = "panel2";
          this.panel2.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
          this.panel2.Size = new System.Drawing.Size(500, 97);
          this.panel2.TabIndex = 0;
          // 
          // labMaxWeight
          // 
          this.labMaxWeight.AutoEllipsis = true;
          this.labMaxWeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labMaxWeight.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labMaxWeight.Image = global::WeighbridgeModule.Properties.Resources.CommonSmallWarn;
          this.labMaxWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labMaxWeight.Location = new System.Drawing.Point(153, 10);
          this.labMaxWeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labMaxWeight.Name = "labMaxWeight";
          this.labMaxWeight.Size = new System.Drawing.Size(109, 20);
          this.labMaxWeight.TabIndex = 70;
          this.labMaxWeight.Text = "      Max 99.999 t";
          this.labMaxWeight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labMaxWeight.Click += new System.EventHandler(this.labMaxWeight_Click);
          // 
          // btnTareWeight
          // 
          this.btnTareWeight.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.btnTareWeight.Location = new System.Drawing.Point(152, 36);
          this.btnTareWeight.Margin = new System.Windows.Forms.Padding(2);
          this.btnTareWeight.Name = "btnTareWeight";
          this.btnTareWeight.Size = new System.Drawing.Size(76, 25);
          this.btnTareWeight.TabIndex = 64;
          this.btnTareWeight.Text = "21.35 t";
          this.btnTareWeight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.btnTareWeight.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
          this.btnTareWeight.UseVisualStyleBackColor = true;
          this.btnTareWeight.Click += new System.EventHandler(this.btnTareWeight_Click);
          // 
          // btnModifyWeightOut
          // 
          this.btnModifyWeightOut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.btnModifyWeightOut.Image = ((System.Drawing.Image)(resources.GetObject("btnModifyWeightOut.Image")));
          this.btnModifyWeightOut.Location = new System.Drawing.Point(467, 34);
          this.btnModifyWeightOut.Margin = new System.Windows.Forms.Padding(2);
          this.btnModifyWeightOut.Name = "btnModifyWeightOut";
          this.btnModifyWeightOut.Size = new System.Drawing.Size(31, 26);
          this.btnModifyWeightOut.TabIndex = 68;
          this.btnModifyWeightOut.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.btnModifyWeightOut.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
          this.btnModifyWeightOut.UseVisualStyleBackColor = true;
          this.btnModifyWeightOut.Click += new System.EventHandler(this.btnModifyWeightOut_Click);
          // 
          // btnModifyWeightIn
          // 
          this.btnModifyWeightIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.btnModifyWeightIn.Image = ((System.Drawing.Image)(resources.GetObject("btnModifyWeightIn.Image")));
          this.btnModifyWeightIn.Location = new System.Drawing.Point(467, 5);
          this.btnModifyWeightIn.Margin = new System.Windows.Forms.Padding(2);
          this.btnModifyWeightIn.Name = "btnModifyWeightIn";
          this.btnModifyWeightIn.Size = new System.Drawing.Size(31, 26);
          this.btnModifyWeightIn.TabIndex = 67;
          this.btnModifyWeightIn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.btnModifyWeightIn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
          this.btnModifyWeightIn.UseVisualStyleBackColor = true;
          this.btnModifyWeightIn.Click += new System.EventHandler(this.btnModifyWeightIn_Click);
          // 
          // txtWeightIn
          // 
          this.txtWeightIn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.txtWeightIn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.txtWeightIn.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.txtWeightIn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.txtWeightIn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.txtWeightIn.Location = new System.Drawing.Point(152, 7);
          this.txtWeightIn.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.txtWeightIn.Name = "txtWeightIn";
          this.txtWeightIn.Size = new System.Drawing.Size(211, 25);
          this.txtWeightIn.TabIndex = 66;
          this.txtWeightIn.Text = "N/A";
          this.txtWeightIn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // labScaleIn
          // 
          this.labScaleIn.AutoEllipsis = true;
          this.labScaleIn.BackColor = System.Drawing.Color.DarkGray;
          this.labScaleIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labScaleIn.ForeColor = System.Drawing.Color.White;
          this.labScaleIn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labScaleIn.Location = new System.Drawing.Point(2, 8);
          this.labScaleIn.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labScaleIn.Name = "labScaleIn";
          this.labScaleIn.Size = new System.Drawing.Size(38, 25);
          this.labScaleIn.TabIndex = 62;
          this.labScaleIn.Text = "IN";
          this.labScaleIn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          // 
          // labScaleOut
          // 
          this.labScaleOut.AutoEllipsis = true;
          this.labScaleOut.BackColor = System.Drawing.Color.DarkGray;
          this.labScaleOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labScaleOut.ForeColor = System.Drawing.Color.White;
          this.labScaleOut.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labScaleOut.Location = new System.Drawing.Point(2, 37);
          this.labScaleOut.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labScaleOut.Name = "labScaleOut";
          this.labScaleOut.Size = new System.Drawing.Size(38, 25);
          this.labScaleOut.TabIndex = 63;
          this.labScaleOut.Text = "OUT";
          this.labScaleOut.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          // 
          // labNetWeight
          // 
          this.labNetWeight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.labNetWeight.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labNetWeight.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labNetWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labNetWeight.Location = new System.Drawing.Point(152, 67);
          this.labNetWeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labNetWeight.Name = "labNetWeight";
          this.labNetWeight.Size = new System.Drawing.Size(211, 25);
          this.labNetWeight.TabIndex = 59;
          this.labNetWeight.Text = "N/A";
          this.labNetWeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // labWeightIn
          // 
          this.labWeightIn.AutoEllipsis = true;
          this.labWeightIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labWeightIn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labWeightIn.Image = global::WeighbridgeModule.Properties.Resources.WeightGrossCombined;
          this.labWeightIn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labWeightIn.Location = new System.Drawing.Point(44, 7);
          this.labWeightIn.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labWeightIn.Name = "labWeightIn";
          this.labWeightIn.Size = new System.Drawing.Size(100, 25);
          this.labWeightIn.TabIndex = 0;
          this.labWeightIn.Text = "Gross:";
          this.labWeightIn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // btnUpdateWeightIn
          // 
          this.btnUpdateWeightIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.btnUpdateWeightIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.btnUpdateWeightIn.Location = new System.Drawing.Point(384, 5);
          this.btnUpdateWeightIn.Margin = new System.Windows.Forms.Padding(2);
          this.btnUpdateWeightIn.Name = "btnUpdateWeightIn";
          this.btnUpdateWeightIn.Size = new System.Drawing.Size(80, 26);
          this.btnUpdateWeightIn.TabIndex = 2;
          this.btnUpdateWeightIn.Text = "Update";
          this.btnUpdateWeightIn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
          this.btnUpdateWeightIn.UseVisualStyleBackColor = true;
          this.btnUpdateWeightIn.Click += new System.EventHandler(this.btnUpdateWeightIn_Click);
          // 
          // label14
          // 
          this.label14.AutoEllipsis = true;
          this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.label14.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.label14.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.label14.Location = new System.Drawing.Point(44, 67);
          this.label14.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.label14.Name = "label14";
          this.label14.Size = new System.Drawing.Size(100, 25);
          this.label14.TabIndex = 6;
          this.label14.Text = "Net:";
          this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // btnUpdateWeightOut
          // 
          this.btnUpdateWeightOut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.btnUpdateWeightOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.btnUpdateWeightOut.Location = new System.Drawing.Point(384, 34);
          this.btnUpdateWeightOut.Margin = new System.Windows.Forms.Padding(2);
          this.btnUpdateWeightOut.Name = "btnUpdateWeightOut";
          this.btnUpdateWeightOut.Size = new System.Drawing.Size(80, 26);
          this.btnUpdateWeightOut.TabIndex = 5;
          this.btnUpdateWeightOut.Text = "Update";
          this.btnUpdateWeightOut.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
          this.btnUpdateWeightOut.UseVisualStyleBackColor = true;
          this.btnUpdateWeightOut.Click += new System.EventHandler(this.btnUpdateWeightOut_Click);
          // 
          // labWeightOut
          // 
          this.labWeightOut.AutoEllipsis = true;
          this.labWeightOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labWeightOut.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labWeightOut.Image = global::WeighbridgeModule.Properties.Resources.WeightTareCombined;
          this.labWeightOut.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labWeightOut.Location = new System.Drawing.Point(44, 36);
          this.labWeightOut.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labWeightOut.Name = "labWeightOut";
          this.labWeightOut.Size = new System.Drawing.Size(100, 25);
          this.labWeightOut.TabIndex = 3;
          this.labWeightOut.Text = "Tare:";
          this.labWeightOut.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // txtWeightOut
          // 
          this.txtWeightOut.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.txtWeightOut.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.txtWeightOut.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.txtWeightOut.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.txtWeightOut.Location = new System.Drawing.Point(152, 36);
          this.txtWeightOut.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.txtWeightOut.Name = "txtWeightOut";
          this.txtWeightOut.Size = new System.Drawing.Size(211, 25);
          this.txtWeightOut.TabIndex = 65;
          this.txtWeightOut.Text = "N/A";
          this.txtWeightOut.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // labWeightOutManual
          // 
          this.labWeightOutManual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.labWeightOutManual.AutoSize = true;
          this.labWeightOutManual.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labWeightOutManual.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labWeightOutManual.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labWeightOutManual.Location = new System.Drawing.Point(362, 34);
          this.labWeightOutManual.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labWeightOutManual.Name = "labWeightOutManual";
          this.labWeightOutManual.Size = new System.Drawing.Size(20, 22);
          this.labWeightOutManual.TabIndex = 69;
          this.labWeightOutManual.Text = "*";
          this.labWeightOutManual.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          this.labWeightOutManual.Visible = false;
          // 
          // labWeightInManual
          // 
          this.labWeightInManual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.labWeightInManual.AutoSize = true;
          this.labWeightInManual.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labWeightInManual.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labWeightInManual.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labWeightInManual.Location = new System.Drawing.Point(362, 2);
          this.labWeightInManual.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labWeightInManual.Name = "labWeightInManual";
          this.labWeightInManual.Size = new System.Drawing.Size(20, 22);
          this.labWeightInManual.TabIndex = 69;
          this.labWeightInManual.Text = "*";
          this.labWeightInManual.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          this.labWeightInManual.Visible = false;
          // 
          // labSchWeight
          // 
          this.labSchWeight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.labSchWeight.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labSchWeight.ForeColor = System.Drawing.Color.White;
          this.labSchWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labSchWeight.Location = new System.Drawing.Point(128, 29);
          this.labSchWeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labSchWeight.Name = "labSchWeight";
          this.labSchWeight.Size = new System.Drawing.Size(239, 25);
          this.labSchWeight.TabIndex = 59;
          this.labSchWeight.Text = "N/A";
          this.labSchWeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.toolTip2.SetToolTip(this.labSchWeight, "Scheduled weight");
          // 
          // labSchWeightTitle
          // 
          this.labSchWeightTitle.AutoEllipsis = true;
          this.labSchWeightTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labSchWeightTitle.ForeColor = System.Drawing.Color.White;
          this.labSchWeightTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labSchWeightTitle.Location = new System.Drawing.Point(5, 33);
          this.labSchWeightTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labSchWeightTitle.Name = "labSchWeightTitle";
          this.labSchWeightTitle.Size = new System.Drawing.Size(115, 17);
          this.labSchWeightTitle.TabIndex = 6;
          this.labSchWeightTitle.Text = "Scheduled:";
          this.labSchWeightTitle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          // 
          // labTolerance
          // 
          this.labTolerance.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
          this.labTolerance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labTolerance.ForeColor = System.Drawing.Color.White;
          this.labTolerance.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.labTolerance.Location = new System.Drawing.Point(366, 29);
          this.labTolerance.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labTolerance.Name = "labTolerance";
          this.labTolerance.Size = new System.Drawing.Size(126, 25);
          this.labTolerance.TabIndex = 27;
          this.labTolerance.Text = "(Exact)";
          this.labTolerance.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.toolTip2.SetToolTip(this.labTolerance, "Tolerance");
          // 
          // toolTip1
          // 
          this.toolTip1.AutomaticDelay = 100;
          this.toolTip1.AutoPopDelay = 0;
          this.toolTip1.InitialDelay = 100;
          this.toolTip1.ReshowDelay = 20;
          this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
          this.toolTip1.ToolTipTitle = "Warning";
          // 
          // labTrailerWeight
          // 
          this.labTrailerWeight.AutoEllipsis = true;
          this.labTrailerWeight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
          this.labTrailerWeight.Cursor = System.Windows.Forms.Cursors.Hand;
          this.labTrailerWeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labTrailerWeight.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
          this.labTrailerWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.labTrailerWeight.Location = new System.Drawing.Point(116, 0);
          this.labTrailerWeight.Margin = new System.Windows.Forms.Padding(0);
          this.labTrailerWeight.Name = "labTrailerWeight";
          this.labTrailerWeight.Size = new System.Drawing.Size(90, 25);
          this.labTrailerWeight.TabIndex = 71;
          this.labTrailerWeight.Text = "Trailer";
          this.labTrailerWeight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          this.labTrailerWeight.Click += new System.EventHandler(this.labTrailerWeight_Click);
          // 
          // panel1
          // 
          this.panel1.BackColor = System.Drawing.Color.Gray;
          this.panel1.Controls.Add(this.labTruckWeight);
          this.panel1.Controls.Add(this.labEqualSign);
          this.panel1.Controls.Add(this.label5);
          this.panel1.Controls.Add(this.labCombinedNetWeight);
          this.panel1.Controls.Add(this.labTrailerWeight);
          this.panel1.Controls.Add(this.labTolerance);
          this.panel1.Controls.Add(this.labSchWeightTitle);
          this.panel1.Controls.Add(this.labSchWeight);
          this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
          this.panel1.Location = new System.Drawing.Point(0, 177);
          this.panel1.Name = "panel1";
          this.panel1.Size = new System.Drawing.Size(500, 61);
          this.panel1.TabIndex = 38;
          // 
          // labTruckWeight
          // 
          this.labTruckWeight.AutoEllipsis = true;
          this.labTruckWeight.BackColor = System.Drawing.SystemColors.Control;
          this.labTruckWeight.Cursor = System.Windows.Forms.Cursors.Hand;
          this.labTruckWeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labTruckWeight.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
          this.labTruckWeight.Image = global::WeighbridgeModule.Properties.Resources.SyncFailed;
          this.labTruckWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.labTruckWeight.Location = new System.Drawing.Point(4, 0);
          this.labTruckWeight.Margin = new System.Windows.Forms.Padding(0);
          this.labTruckWeight.Name = "labTruckWeight";
          this.labTruckWeight.Size = new System.Drawing.Size(90, 25);
          this.labTruckWeight.TabIndex = 70;
          this.labTruckWeight.Text = "Truck";
          this.labTruckWeight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          this.labTruckWeight.Click += new System.EventHandler(this.labTruckWeight_Click);
          // 
          // labEqualSign
          // 
          this.labEqualSign.AutoEllipsis = true;
          this.labEqualSign.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
          this.labEqualSign.ForeColor = System.Drawing.Color.White;
          this.labEqualSign.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labEqualSign.Location = new System.Drawing.Point(206, -1);
          this.labEqualSign.Margin = new System.Windows.Forms.Padding(0);
          this.labEqualSign.Name = "labEqualSign";
          this.labEqualSign.Size = new System.Drawing.Size(22, 25);
          this.labEqualSign.TabIndex = 74;
          this.labEqualSign.Text = "=";
          this.labEqualSign.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          // 
          // label5
          // 
          this.label5.AutoEllipsis = true;
          this.label5.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold);
          this.label5.ForeColor = System.Drawing.Color.White;
          this.label5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.label5.Location = new System.Drawing.Point(94, 0);
          this.label5.Margin = new System.Windows.Forms.Padding(0);
          this.label5.Name = "label5";
          this.label5.Size = new System.Drawing.Size(22, 25);
          this.label5.TabIndex = 73;
          this.label5.Text = "+";
          this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
          // 
          // labCombinedNetWeight
          // 
          this.labCombinedNetWeight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
          this.labCombinedNetWeight.Font = new System.Drawing.Font("Consolas", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labCombinedNetWeight.ForeColor = System.Drawing.Color.White;
          this.labCombinedNetWeight.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.labCombinedNetWeight.Location = new System.Drawing.Point(224, 0);
          this.labCombinedNetWeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
          this.labCombinedNetWeight.Name = "labCombinedNetWeight";
          this.labCombinedNetWeight.Size = new System.Drawing.Size(143, 25);
          this.labCombinedNetWeight.TabIndex = 72;
          this.labCombinedNetWeight.Text = "N/A";
          this.labCombinedNetWeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.toolTip2.SetToolTip(this.labCombinedNetWeight, "The combined net weight of truck & trailer");
          // 
          // toolTip2
          // 
          this.toolTip2.AutomaticDelay = 100;
          this.toolTip2.AutoPopDelay = 0;
          this.toolTip2.InitialDelay = 100;
          this.toolTip2.ReshowDelay = 20;
          // 
          // multiScaleView1
          // 
          this.multiScaleView1.BackColor = System.Drawing.Color.Gray;
          this.multiScaleView1.Dock = System.Windows.Forms.DockStyle.Top;
          this.multiScaleView1.Location = new System.Drawing.Point(0, 0);
          this.multiScaleView1.Margin = new System.Windows.Forms.Padding(2);
          this.multiScaleView1.Name = "multiScaleView1";
          this.multiScaleView1.Selectable = false;
          this.multiScaleView1.Size = new System.Drawing.Size(500, 80);
          this.multiScaleView1.TabIndex = 37;
          // 
          // WeightEditorView
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Controls.Add(this.panel2);
          this.Controls.Add(this.panel1);
          this.Controls.Add(this.multiScaleView1);
          this.Name = "WeightEditorView";
          this.Size = new System.Drawing.Size(500, 238);
          this.panel2.ResumeLayout(false);
          this.panel2.PerformLayout();
          this.panel1.ResumeLayout(false);
          this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnTareWeight;
        private System.Windows.Forms.Button btnModifyWeightOut;
        private System.Windows.Forms.Button btnModifyWeightIn;
        private System.Windows.Forms.Label txtWeightIn;
        private System.Windows.Forms.Label labScaleIn;
        private System.Windows.Forms.Label labScaleOut;
        private System.Windows.Forms.Label labNetWeight;
        private System.Windows.Forms.Label labWeightIn;
        private System.Windows.Forms.Button btnUpdateWeightIn;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btnUpdateWeightOut;
        private System.Windows.Forms.Label labWeightOut;
        private System.Windows.Forms.Label labTolerance;
        private System.Windows.Forms.Label txtWeightOut;
        private MultiScaleView multiScaleView1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label labWeightOutManual;
        private System.Windows.Forms.Label labWeightInManual;
        private System.Windows.Forms.Label labSchWeight;
        private System.Windows.Forms.Label labSchWeightTitle;
        private System.Windows.Forms.Label labTruckWeight;
        private System.Windows.Forms.Label labTrailerWeight;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labEqualSign;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labCombinedNetWeight;
        private System.Windows.Forms.ToolTip toolTip2;
        private System.Windows.Forms.Label labMaxWeight;
    }
}
