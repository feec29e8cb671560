/*
 * Numeric keypad dialog that wraps a GenLib.UI.NumberPad around its panel, display label and title
 * label. The pad's own PadPressed method handles key presses. When the pad raises OnPadActivated,
 * the form applies the current colour scheme and shows itself modally over Main.MainForm. Prompt
 * builds a TextBox to carry the value, hands it to the pad, then reads back its text and the
 * _sPressed flag that the Accept and Cancel handlers set before closing.
 */
using System ;
using System.Drawing ;
using System.Windows.Forms ;

namespace GenLib.Forms
{
	/// <summary>
	/// Summary description for fWCENumberPad.
	/// </summary>
	public class fWCENumberPad : System.Windows.Forms.Form
	{
		private	System.Windows.Forms.Label fTitle ;
		private System.Windows.Forms.Label fInputField ;
		private System.Windows.Forms.Panel panel1 ;
		private System.Windows.Forms.Button bBackspace ;
		private System.Windows.Forms.Button bAccept ;
		private System.Windows.Forms.Button bCancel ;

		private GenLib.UI.NumberPad _NPad ;
		/// <summary>
		/// Holds "accept" or "cancel" from the last button press. Prompt clears it first, so a form
		/// closed any other way leaves it empty and Prompt returns false.
		/// </summary>
		private string _sPressed = "" ;

		public fWCENumberPad()
		{	InitializeComponent();
			_NPad = new GenLib.UI.NumberPad( panel1, fInputField, Color.Red, Color.DarkGreen, fTitle, new Font( "Arial",20,FontStyle.Bold ) ) ;
			_NPad.OnPadPressed += new GenLib.UI.NumberPad.PadPressedDelegate( _NPad.PadPressed ) ;
			_NPad["*"].BringToFront() ;

			_NPad.OnPadActivated += new GenLib.UI.NumberPad.PadActivatedDelegate( _NPad_OnPadActivated ) ;
			GenLib.Utils.UI.CenterForm( this ) ;
		}

		public void SetField( string pTitle, TextBox pField, string pType )
		{	_NPad.SetupField( this, pTitle, pField, pType ) ;
		}

		public bool Prompt( string psTitle, ref string psText, int piMaxLength, string psType )
		{	_sPressed = "" ;
		
			TextBox fField = new TextBox();
			fField.MaxLength = piMaxLength ;
			fField.Text = psText ;

			_NPad.ShowTitle( fField, psType ) ;
			_NPad.SetField( psTitle, fField, psType ) ;

			// psText receives the field's text on both outcomes; only the return value tells
			// accept from cancel.
			psText = fField.Text ;
			return ( _sPressed == "accept" ) ;
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		    base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.fTitle = new System.Windows.Forms.Label();
            this.fInputField = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bBackspace = new System.Windows.Forms.Button();
            this.bAccept = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // fTitle
            // 
            this.fTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
            this.fTitle.Location = new System.Drawing.Point(7, 9);
            this.fTitle.Name = "fTitle";
            this.fTitle.Size = new System.Drawing.Size(305, 20);
            this.fTitle.TabIndex = 3;
            // 
            // fInputField
            // 
            this.fInputField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fInputField.Font = new System.Drawing.Font("Arial", 21.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fInputField.Location = new System.Drawing.Point(4, 39);
            this.fInputField.Name = "fInputField";
            this.fInputField.Size = new System.Drawing.Size(188, 32);
            this.fInputField.TabIndex = 0;
            this.fInputField.Text = "123456";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Location = new System.Drawing.Point(10, 77);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(300, 260);
            this.panel1.TabIndex = 0;
            // 
            // bBackspace
            // 
            this.bBackspace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bBackspace.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.bBackspace.Location = new System.Drawing.Point(192, 39);
            this.bBackspace.Name = "bBackspace";
            this.bBackspace.Size = new System.Drawing.Size(120, 32);
            this.bBackspace.TabIndex = 2;
            this.bBackspace.Text = "Backspace";
            this.bBackspace.Click += new System.EventHandler(this.bBackspace_Click);
            // 
            // bAccept
            // 
            this.bAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bAccept.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.bAccept.Location = new System.Drawing.Point(8, 343);
            this.bAccept.Name = "bAccept";
            this.bAccept.Size = new System.Drawing.Size(152, 46);
            this.bAccept.TabIndex = 1;
            this.bAccept.Text = "Accept";
            this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.bCancel.Location = new System.Drawing.Point(168, 343);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(144, 46);
            this.bCancel.TabIndex = 0;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // fWCENumberPad
            // 
            this.ClientSize = new System.Drawing.Size(318, 401);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.fInputField);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bAccept);
            this.Controls.Add(this.bBackspace);
            this.Controls.Add(this.fTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fWCENumberPad";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

		}
		#endregion

		private void bAccept_Click(object sender, System.EventArgs e)
		{	_sPressed = "accept" ;
			_NPad.DoAccept() ;
			Close() ;
		}

		private void bBackspace_Click(object sender, System.EventArgs e)
		{	 _NPad.DoBackspace() ;
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{	_sPressed = "cancel" ;
		    Close() ;
		}

		/// <summary>
		/// The colour scheme is applied before ShowDialog because ShowDialog blocks until the form
		/// is closed.
		/// </summary>
		private void _NPad_OnPadActivated()
		{	GenLib.UI.ColorScheme.Current.ApplyTo( this ) ;
            base.ShowDialog( Main.MainForm );
		}

	}
}
