/*
 * Progress window with a title, a "Please Wait..." message line and a bar whose range starts as 0
 * to 10. Construction centres and logs the form. Its first Load sets the static CreatedForm event,
 * so code holding that event can wait until a window has loaded before driving it through BarMax,
 * Position, Message and Title. KillMe has an event-handler signature so it can be attached to an
 * event to close the form.
 */
using System ;
using System.Drawing ;
using System.Windows.Forms ;

namespace GenLib.Forms
{
	/// <summary>
	/// Summary description for fWCEProgress.
	/// </summary>
	public class fWCEProgress : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared by every instance and created unsignalled; within this class only the Load
		/// handler sets it, and nothing here resets it.
		/// </summary>
		public static System.Threading.ManualResetEvent CreatedForm = new System.Threading.ManualResetEvent( false ) ;

		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblPW;
		private System.Windows.Forms.ProgressBar progressBarEx1;

		public fWCEProgress()
		{	InitializeComponent();
			this.Load += new EventHandler( fWCEProgress_Activated ) ;
			GenLib.Utils.UI.CenterForm( this ) ;
			GenLib.Utils.Log.Add( "Form Created", "fWCEProgress::fWCEProgress" ) ;
		}

		/// <summary>
		/// Hooked to Load, not Activated, by the constructor; it detaches itself so it runs once
		/// per instance.
		/// </summary>
		private void fWCEProgress_Activated(object sender, EventArgs e)
		{	CreatedForm.Set() ;
			this.Load -= new EventHandler( fWCEProgress_Activated ) ;
		}

		private void fWCEProgress_Deactivate(object sender, System.EventArgs e)
		{	this.Focus() ;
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
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblPW = new System.Windows.Forms.Label();
            this.progressBarEx1 = new System.Windows.Forms.ProgressBar();
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(24, 16);
            this.lblTitle.Size = new System.Drawing.Size(392, 80);
            this.lblTitle.Text = "label1";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblPW.Location = new System.Drawing.Point(24, 128);
            this.lblPW.Size = new System.Drawing.Size(392, 20);
            this.lblPW.Text = "Please Wait...";
            this.progressBarEx1.BackColor = System.Drawing.SystemColors.Control;
            this.progressBarEx1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.progressBarEx1.Location = new System.Drawing.Point(24, 144);
            this.progressBarEx1.Maximum = 10;
            this.progressBarEx1.Minimum = 0;
            this.progressBarEx1.Size = new System.Drawing.Size(392, 24);
            this.progressBarEx1.Step = 0;
            this.progressBarEx1.Text = "0%";
            this.progressBarEx1.Value = 0;
            this.ClientSize = new System.Drawing.Size(442, 184);
            this.ControlBox = false;
            this.Controls.Add(this.progressBarEx1);
            this.Controls.Add(this.lblPW);
            this.Controls.Add(this.lblTitle);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Processing...";
		}
		#endregion

		public int BarMax
		{	set
			{	progressBarEx1.Maximum = value ;
			}
			get
			{	return progressBarEx1.Maximum ;
			}
		}

		public int Position
		{	set 
			{	GenLib.Utils.Log.Add( "Setting Position", "fWCEProgress::Position" ) ;
				// Clamps instead of handing ProgressBar a value outside its range, which it would
				// reject; with Maximum 10, 15 shows as 10 and -3 as 0. Every set is also logged.
				if ( ( value >= 0 ) && ( value <= progressBarEx1.Maximum ) )
					progressBarEx1.Value = value ;
				else 
					if ( value < 0 )
						progressBarEx1.Value = 0 ;
					else
						progressBarEx1.Value = progressBarEx1.Maximum ;
			}
			get
			{	return progressBarEx1.Value ;
			}
		}

		/// <summary>
		/// Write-only; the text always follows the fixed "Please Wait...   " prefix, so an empty
		/// value leaves just the prefix.
		/// </summary>
		public string Message { set { lblPW.Text = "Please Wait...   " + value ; } }
		public string Title { set { lblTitle.Text = value ; } }

		public void KillMe( object o, EventArgs e )
		{	Close() ;
		}

	}

}
