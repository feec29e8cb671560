/*
 * Shows a modal message box with a title, a body and one, two or three buttons, optionally in a
 * red alert style. Callers set the strings with SetText, choose the button count and labels with
 * an InitButtons overload, then show the form. Every button handler copies the clicked button's
 * label into ButtonPressed and closes the form, so the caller identifies the choice by comparing
 * it with the labels it supplied. The constructor records the standard font and background so that
 * NormalStyle can undo AlertStyle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GenLib.Utils;

namespace GenLib.Forms
{
    public class fWCEMessage : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Label lblText;
        public System.Windows.Forms.Label lblTitle;
        public System.Windows.Forms.Button b2B;
        public System.Windows.Forms.Button b2A;
        public System.Windows.Forms.Button b3B;
        public System.Windows.Forms.Button b3A;
        public System.Windows.Forms.Button b3C;
        private System.Windows.Forms.Button bOK;

        private Color _cBGStd;
        private Color _cBGAlert;
        private Font _fLblStd;
        private Font _fLblAlert;

        public string ButtonPressed = "";

        public fWCEMessage()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            GenLib.Utils.UI.CenterForm(this);

            UI.ColorScheme.Current.ApplyTo(this);

            // Captured after the colour scheme is applied, so
            // NormalStyle restores the scheme's background.
            _cBGStd = this.BackColor;
            _fLblStd = lblText.Font;
            // The alert font keeps the standard face and style and only changes the size to 30.
            _fLblAlert = new System.Drawing.Font(_fLblStd.Name, 30, _fLblStd.Style);

            _cBGAlert = Color.Red;

            ShowInTaskbar = false;
        }


        protected override void Dispose( bool disposing )
        {
            if (disposing && _fLblAlert != null)
                _fLblAlert.Dispose();
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblText = new System.Windows.Forms.Label();
            this.bOK = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.b2B = new System.Windows.Forms.Button();
            this.b2A = new System.Windows.Forms.Button();
            this.b3B = new System.Windows.Forms.Button();
            this.b3A = new System.Windows.Forms.Button();
            this.b3C = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F);
            this.lblText.Location = new System.Drawing.Point(12, 57);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(456, 260);
            this.lblText.TabIndex = 7;
            this.lblText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // bOK
            // 
            this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.bOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.bOK.Location = new System.Drawing.Point(168, 320);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(148, 48);
            this.bOK.TabIndex = 6;
            this.bOK.Text = "OK";
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(456, 48);
            this.lblTitle.TabIndex = 5;
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // b2B
            // 
            this.b2B.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.b2B.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.b2B.Location = new System.Drawing.Point(244, 320);
            this.b2B.Name = "b2B";
            this.b2B.Size = new System.Drawing.Size(148, 48);
            this.b2B.TabIndex = 3;
            this.b2B.Text = "2B";
            this.b2B.Click += new System.EventHandler(this.b2B_Click);
            // 
            // b2A
            // 
            this.b2A.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.b2A.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.b2A.Location = new System.Drawing.Point(88, 320);
            this.b2A.Name = "b2A";
            this.b2A.Size = new System.Drawing.Size(148, 48);
            this.b2A.TabIndex = 4;
            this.b2A.Text = "2A";
            this.b2A.Click += new System.EventHandler(this.b2A_Click);
            // 
            // b3B
            // 
            this.b3B.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.b3B.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.b3B.Location = new System.Drawing.Point(164, 320);
            this.b3B.Name = "b3B";
            this.b3B.Size = new System.Drawing.Size(148, 48);
            this.b3B.TabIndex = 1;
            this.b3B.Text = "3B";
            this.b3B.Click += new System.EventHandler(this.b3B_Click);
            // 
            // b3A
            // 
            this.b3A.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b3A.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.b3A.Location = new System.Drawing.Point(8, 320);
            this.b3A.Name = "b3A";
            this.b3A.Size = new System.Drawing.Size(148, 48);
            this.b3A.TabIndex = 2;
            this.b3A.Text = "3A";
            this.b3A.Click += new System.EventHandler(this.b3A_Click);
            // 
            // b3C
            // 
            this.b3C.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.b3C.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold);
            this.b3C.Location = new System.Drawing.Point(320, 320);
            this.b3C.Name = "b3C";
            this.b3C.Size = new System.Drawing.Size(148, 48);
            this.b3C.TabIndex = 0;
            this.b3C.Text = "3C";
            this.b3C.Click += new System.EventHandler(this.b3C_Click);
            // 
            // fWCEMessage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(478, 376);
            this.ControlBox = false;
            this.Controls.Add(this.b3C);
            this.Controls.Add(this.b3B);
            this.Controls.Add(this.b3A);
            this.Controls.Add(this.b2B);
            this.Controls.Add(this.b2A);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.lblText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "fWCEMessage";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "INFORMATION";
            this.ResumeLayout(false);

        }
        #endregion

        public void AlertStyle()
        {
            lblText.Font = _fLblAlert;
            this.BackColor = _cBGAlert;
        }

        public void NormalStyle()
        {
            lblText.Font = _fLblStd;
            this.BackColor = _cBGStd;
        }

        /// <summary>
        /// Shows exactly the button group for 1, 2 or 3; any other number hides every button.
        /// </summary>
        public void HideButtons(int iNo)
        {
            bOK.Visible = (iNo == 1);
            b2A.Visible = (iNo == 2);
            b2B.Visible = (iNo == 2);
            b3A.Visible = (iNo == 3);
            b3B.Visible = (iNo == 3);
            b3C.Visible = (iNo == 3);
        }

        /// <summary>
        /// Each overload first shows only its own button group, then labels those buttons in
        /// left-to-right order.
        /// </summary>
        public void InitButtons(string sB1)
        {
            HideButtons(1);
            bOK.Text = sB1;
        }

        public void InitButtons(string sB1, string sB2)
        {
            HideButtons(2);
            b2A.Text = sB1;
            b2B.Text = sB2;
        }

        public void InitButtons(string sB1, string sB2, string sB3)
        {
            HideButtons(3);
            b3A.Text = sB1;
            b3B.Text = sB2;
            b3C.Text = sB3;
        }

        public void SetText(string psText, string psTitle)
        {
            lblText.Text = GenLib.Utils.General.LabelText(psText);
            lblTitle.Text = psTitle;
        }

        private void bOK_Click(object sender, System.EventArgs e)
        {
            // Stores the label rather than an identity, so two buttons given the same label cannot
            // be told apart by the caller.
            ButtonPressed = bOK.Text;
            this.Close();
        }

        private void b2A_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = b2A.Text;
            this.Close();
        }

        private void b2B_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = b2B.Text;
            this.Close();
        }

        private void b3A_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = b3A.Text;
            this.Close();
        }

        private void b3B_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = b3B.Text;
            this.Close();
        }

        private void b3C_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = b3C.Text;
            this.Close();
        }
    }
}
