/*
 * A number-pad dialog that edits a value through a NumberPad helper, which draws keys into panel1
 * and echoes input in fInputField. Prompt copies the caller's text and maximum length into a
 * temporary TextBox and lets the pad edit it. It then writes the text back through the ref
 * parameter and returns true only when Accept was pressed. One Prompt overload uses ShowDialog;
 * the other shows the form and waits in a DoEvents loop until _sPressed is set or closing is
 * requested.
 */
using System;
using System.Windows.Forms;
using System.Data;
using GenLib.Utils;
using GenLib.ElvoRix;
using GenLib.UI;

// Form
namespace GenLib.Forms
{
	public class fPPCNumberPad : System.Windows.Forms.Form
	{
		public GenLib.UI.PPCForm PPCForm;
		private System.Windows.Forms.Label fTitle;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label fInputField;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button bBackspace;
		private System.Windows.Forms.Button bAccept;
		private System.Windows.Forms.Button bCancel;
		private GenLib.UI.NumberPad _NPad;
		/// <summary>
		/// Empty while waiting, then accept or cancel from the buttons; a pad activation clears it
		/// again.
		/// </summary>
		private string _sPressed = "";

		public fPPCNumberPad()
		{
			InitializeComponent();
			_NPad = new NumberPad(panel1, fInputField, System.Drawing.Color.White, System.Drawing.Color.LightBlue, 
				fTitle, new System.Drawing.Font("MS Sans Serif", 10F, System.Drawing.FontStyle.Bold));
			_NPad.OnPadPressed += new NumberPad.PadPressedDelegate(_NPad.PadPressed);
			_NPad.OnPadActivated += new NumberPad.PadActivatedDelegate(this._NPad_OnPadActivated);
			_NPad.OnFieldPressed += new NumberPad.FieldPressedDelegate(this._NPad_OnFieldPressed);
		}

		public void SetField(string pTitle, TextBox pField, string pType)
		{  
			_NPad.SetupField(this, pTitle, pField, pType);
		}

		public bool Prompt(string psTitle, ref string psText, int piMaxLength, string psType)
		{
			// The temporary box carries MaxLength to the pad without touching any caller control.
			TextBox ptb = new TextBox();
			ptb.MaxLength = piMaxLength;
			ptb.Text = psText;
			_NPad.ShowTitle(ptb, psType);
			_NPad.SetField(psTitle, ptb, psType);
			_sPressed = "";
			this.ShowDialog(Main.MainForm);
			// psText receives the edited text whatever the outcome, so callers depend on the
			// return value to decide whether to use it.
			psText = ptb.Text;
			return _sPressed == "accept";
		}

		public bool Prompt(string psTitle, ref string psText, int piMaxLength, string psType, PPCForm pfMain)
		{
			// Clears any leftover close request so the wait below is not ended before the user
			// acts.
			piSystem.CloseForms = false;
			TextBox ptb = new TextBox();
			ptb.MaxLength = piMaxLength;
			ptb.Text = psText;
			_sPressed = "";
			_NPad.ShowTitle(ptb, psType);
			_NPad.SetField(psTitle, ptb, psType);
			pfMain.Visible = true;
			this.Show();
			this.Refresh();
			// Raised only for the span of the wait, and lowered again however the loop ends.
			piSystem.DialogCount++;

			while(_sPressed == "" && !piSystem.CloseForms && !GenLib.Events.ApplicationClosing)
				System.Windows.Forms.Application.DoEvents();

			piSystem.DialogCount--;
			psText = ptb.Text;

			return _sPressed == "accept";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.fTitle = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.fInputField = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.bBackspace = new System.Windows.Forms.Button();
			this.bAccept = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			// 
			// fTitle
			// 
			this.fTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.fTitle.Location = new System.Drawing.Point(4, 4);
			this.fTitle.Size = new System.Drawing.Size(236, 16);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel3.Controls.Add(this.fInputField);
			this.panel3.Location = new System.Drawing.Point(4, 20);
			this.panel3.Size = new System.Drawing.Size(156, 32);
			// 
			// fInputField
			// 
			this.fInputField.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
			this.fInputField.ForeColor = System.Drawing.Color.White;
			this.fInputField.Location = new System.Drawing.Point(4, 6);
			this.fInputField.Size = new System.Drawing.Size(152, 20);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel2.Controls.Add(this.panel1);
			this.panel2.Location = new System.Drawing.Point(4, 56);
			this.panel2.Size = new System.Drawing.Size(232, 173);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Window;
			this.panel1.Location = new System.Drawing.Point(4, 4);
			this.panel1.Size = new System.Drawing.Size(224, 165);
			// 
			// bBackspace
			// 
			this.bBackspace.Location = new System.Drawing.Point(160, 20);
			this.bBackspace.Size = new System.Drawing.Size(76, 32);
			this.bBackspace.Text = "Backspace";
			this.bBackspace.Click += new System.EventHandler(this.bBackspace_Click);
			// 
			// bAccept
			// 
			this.bAccept.Location = new System.Drawing.Point(-1, 234);
			this.bAccept.Size = new System.Drawing.Size(121, 46);
			this.bAccept.Text = "Accept";
			this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(119, 234);
			this.bCancel.Size = new System.Drawing.Size(122, 46);
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// fPPCNumberPad
			// 
			this.ClientSize = new System.Drawing.Size(240, 278);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bAccept);
			this.Controls.Add(this.bBackspace);
			this.Controls.Add(this.fTitle);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Text = "Start";
		}


		private void bAccept_Click(object sender, System.EventArgs e)
		{
			_sPressed = "accept";
			// The pad finishes its accept step before the form is closed or deactivated.
			_NPad.DoAccept();
			// The modal prompt is closed; the one shown in the PPCForm is deactivated.
			if(this.Modal)
				this.Close();
			else
				this.OnDeactivate(System.EventArgs.Empty);
		}

		private void bBackspace_Click(object sender, System.EventArgs e)
		{
			_NPad.DoBackspace();
		}

		private void bCancel_Click(object sender, EventArgs e)
		{
			_sPressed = "cancel";
			// The modal prompt is closed; the one shown in the PPCForm is deactivated.
			if(this.Modal)
				this.Close();
			else
				this.OnDeactivate(System.EventArgs.Empty);
		}

		private void _NPad_OnPadActivated()
		{
			// Activating the pad clears a previous result, so a new entry is not mistaken for a
			// finished one.
			_sPressed = "";
		}

		private void _NPad_OnFieldPressed()
		{
			if(this.PPCForm != null)
				this.PPCForm.Visible = true;
		}

	}
}
