/*
 * A message box with a title, body text and one, two or three buttons, whose labels become the
 * result. Callers set the text with SetText, choose a button set with an InitButtons overload and
 * optionally switch AlertStyle or NormalStyle. They then call PPCShowDialog, which waits until a
 * click handler copies its button's label into ButtonPressed. The constructor captures the
 * standard background and font so NormalStyle can restore them after AlertStyle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GenLib.Utils;
using GenLib.ElvoRix;
using GenLib.UI;

// Form
namespace GenLib.Forms
{
	public class fPPCMessage : System.Windows.Forms.Form
	{
		/// <summary>
		/// Null means a normal modal dialog; otherwise the form is shown through PPCForm and waited
		/// on in a DoEvents loop.
		/// </summary>
		public GenLib.UI.PPCForm PPCForm;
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

		/// <summary>
		/// Holds the clicked button's label, so two buttons with the same text give the same
		/// result.
		/// </summary>
		public string ButtonPressed = "";

		public fPPCMessage()
		{
			InitializeComponent();
			this._cBGStd = this.BackColor;
			this._fLblStd = lblText.Font;
			// The alert font keeps the standard face and style and changes only the size to 18.
			this._fLblAlert = new Font(_fLblStd.Name, 18F, _fLblStd.Style);
			this._cBGAlert = System.Drawing.Color.Red;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			if(disposing && this._fLblAlert != null)
			{
				this._fLblAlert.Dispose();
				this._fLblAlert = null;
			}
		}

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
			// 
			// lblText
			// 
			this.lblText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular);
			this.lblText.Location = new System.Drawing.Point(8, 48);
			this.lblText.Size = new System.Drawing.Size(226, 172);
			this.lblText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(72, 224);
			this.bOK.Size = new System.Drawing.Size(96, 48);
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(bOK_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(8, 16);
			this.lblTitle.Size = new System.Drawing.Size(226, 30);
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// b2B
			// 
			this.b2B.Location = new System.Drawing.Point(124, 224);
			this.b2B.Size = new System.Drawing.Size(108, 48);
			this.b2B.Text = "2B";
			this.b2B.Click += new System.EventHandler(this.b2B_Click);
			// 
			// b2A
			// 
			this.b2A.Location = new System.Drawing.Point(8, 224);
			this.b2A.Size = new System.Drawing.Size(108, 48);
			this.b2A.Text = "2A";
			this.b2A.Click += new System.EventHandler(this.b2A_Click);
			// 
			// b3B
			// 
			this.b3B.Location = new System.Drawing.Point(84, 224);
			this.b3B.Size = new System.Drawing.Size(74, 48);
			this.b3B.Text = "3B";
			this.b3B.Click += new System.EventHandler(this.b3B_Click);
			// 
			// b3A
			// 
			this.b3A.Location = new System.Drawing.Point(8, 224);
			this.b3A.Size = new System.Drawing.Size(74, 48);
			this.b3A.Text = "3A";
			this.b3A.Click += new System.EventHandler(this.b3A_Click);
			// 
			// b3C
			// 
			this.b3C.Location = new System.Drawing.Point(160, 224);
			this.b3C.Size = new System.Drawing.Size(74, 48);
			this.b3C.Text = "3C";
			this.b3C.Click += new System.EventHandler(this.b3C_Click);
			// 
			// fPPCMessage
			// 
			this.ClientSize = new System.Drawing.Size(240, 278);
			this.Controls.Add(this.b3C);
			this.Controls.Add(this.b3B);
			this.Controls.Add(this.b3A);
			this.Controls.Add(this.b2B);
			this.Controls.Add(this.b2A);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.lblText);
			this.Text = "Start";
		}

		private void CloseForm()
		{
			if(this.PPCForm == null)
				this.Close();
			else
				this.OnDeactivate(System.EventArgs.Empty);
		}

		public void AlertStyle()
		{
			this.lblText.Font = this._fLblAlert;
			this.BackColor = this._cBGAlert;
		}

		public void NormalStyle()
		{
			this.lblText.Font = this._fLblStd;
			this.BackColor = this._cBGStd;
		}

		public void PPCShowDialog()
		{
			if(this.PPCForm == null)
			{
				ButtonPressed = "";
				this.ShowDialog(Main.MainForm);
			}
			else
			{
				piSystem.CloseForms = false;
				piSystem.DialogCount++;
				// Cleared here so a result from an earlier showing of this form does not end the
				// wait immediately.
				ButtonPressed = "";
				this.PPCForm.Visible = true;
				this.Refresh();

				while(ButtonPressed == "" && !piSystem.CloseForms && !GenLib.Events.ApplicationClosing)
					System.Windows.Forms.Application.DoEvents();

				piSystem.DialogCount--;
			}
		}

		/// <summary>
		/// Exactly one button set is shown for 1, 2 or 3; any other value hides every button.
		/// </summary>
		public void HideButtons(int iNo)
		{
			bOK.Visible	= (iNo == 1);
			b2A.Visible = (iNo == 2);
			b2B.Visible = (iNo == 2);
			b3A.Visible = (iNo == 3);
			b3B.Visible = (iNo == 3);
			b3C.Visible = (iNo == 3);
		}

		/// <summary>
		/// Each overload shows its button set and labels it left to right with the given texts.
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
			// The body text is passed through General.LabelText before display; the title is shown
			// as given.
			lblText.Text = GenLib.Utils.General.LabelText(psText);
			lblTitle.Text = psTitle;
		}

		private void bOK_Click(object sender, System.EventArgs e)
		{
			ButtonPressed = bOK.Text;
			CloseForm();
		}

		private void b2A_Click(object sender, System.EventArgs e)
		{
			ButtonPressed = b2A.Text;
			CloseForm();
		}

		private void b2B_Click(object sender, System.EventArgs e)
		{
			ButtonPressed = b2B.Text;
			CloseForm();
		}

		private void b3A_Click(object sender, System.EventArgs e)
		{
			ButtonPressed = b3A.Text;
			CloseForm();
		}

		private void b3B_Click(object sender, System.EventArgs e)
		{
			ButtonPressed = b3B.Text;
			CloseForm();
		}

		private void b3C_Click(object sender, EventArgs e)
		{
			ButtonPressed = b3C.Text;
			CloseForm();
		}
	}
}
