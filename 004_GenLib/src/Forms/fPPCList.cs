/*
 * Shows a DataTable as a touch list so the user can pick a row, then writes the chosen code and
 * description back into the caller's text boxes. ShowList checks its inputs, binds the table,
 * preselects the row whose code matches the code box, picks a button layout and then blocks in
 * PPCShowDialog. It stays blocked until a click handler sets ButtonPressed. ShowList then branches
 * on that string to accept, clear or ask for custom text. ButtonPressed is the only state shared
 * by the handlers and the waiting call, so ShowList resets it each time.
 */
using System;
using System.Data;
using System.Windows.Forms;

using GenLib.UI;
using GenLib.Utils;
using GenLib.ElvoRix;

// Form
namespace GenLib.Forms
{
	public class fPPCList : System.Windows.Forms.Form
	{
		/// <summary>
		/// When null the form runs as an ordinary modal dialog; otherwise it is shown through
		/// PPCForm.Visible and dismissed by deactivation.
		/// </summary>
		public GenLib.UI.PPCForm PPCForm;
		private System.Windows.Forms.ListViewItem listItem1;
		private System.Windows.Forms.ListViewItem listItem2;
		private System.Windows.Forms.Button bAccept;
		public System.Windows.Forms.ListBox lbMain;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.Button bClear;
		private System.Windows.Forms.Button bClear2;
		private System.Windows.Forms.Button bCancel2;
		private System.Windows.Forms.Button bAccept2;
		private System.Windows.Forms.Button bCustom;
		/// <summary>
		/// Empty while the dialog waits; the click handlers set it to Accept, Cancel, Clear or
		/// Custom, and any non-empty value ends the wait.
		/// </summary>
		public string ButtonPressed = "";

		public fPPCList()
		{
			InitializeComponent();
			GenLib.Utils.UI.CenterForm(this);
		}

		/// <summary>
		/// Ends the dialog in the same way PPCShowDialog opened it, modal close or deactivation.
		/// </summary>
		private void CloseForm()
		{
			if (PPCForm == null)
				this.Close();
			else
				this.OnDeactivate(System.EventArgs.Empty);
		}

		/// <summary>
		/// In the PPCForm path this does not return until ButtonPressed is set, piSystem.CloseForms
		/// is raised or the application is closing, with DoEvents keeping clicks flowing and
		/// DialogCount raised for the whole wait.
		/// </summary>
		public void PPCShowDialog()
		{
			if (PPCForm == null)
				this.ShowDialog(Main.MainForm);
			else
			{
				// Clearing a leftover close request keeps it from ending this wait at once.
				piSystem.CloseForms = false;
				piSystem.DialogCount++;
				this.PPCForm.Visible = true;
				this.Refresh();

				while (this.ButtonPressed == "" && !piSystem.CloseForms && !GenLib.Events.ApplicationClosing)
					System.Windows.Forms.Application.DoEvents();

				piSystem.DialogCount--;
			}
		}

		public bool ShowList(string psTitle, TextBox ptbCodeField, TextBox ptbDescField,
			DataTable pdt, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom)
		{
			if (pbCustom && ptbDescField == null)
			{
				piMessage.Show("Unable to show custom text field without description field", "Unable to show list");
				return false;
			}

			if (pdt == null)
			{
				piMessage.Show("List data is empty", "Unable to show list");
				return false;
			}

			this.ButtonPressed = "";
			Cursor.Current = Cursors.WaitCursor;
			this.Text = psTitle;
			this.lbMain.Visible = false;

			// Setting null first forces a rebind even when the same table is passed again.
			this.lbMain.DataSource = null;
			this.lbMain.DataSource = pdt;

			if (psDescCol == "")
				this.lbMain.DisplayMember = psCodeCol;
			else
				this.lbMain.DisplayMember = psDescCol;

			// Example: codes A, B, C with B in the box give iRow 1, which is selected; with Z the
			// scan ends at 3, equal to the row count, so nothing is preselected.
			int iRow = 0;
			try
			{
				foreach (DataRow dr in pdt.Rows)
				{
					// The string cast throws for a missing, non-string or DBNull column, which the
					// catch reports as a column problem.
					if ((string)dr[psCodeCol] == ptbCodeField.Text)
						break;
					iRow++;
				}
			}
			catch
			{
				Cursor.Current = Cursors.Default;
				piMessage.Show("Error displaying list, check columns in list");
				return false;
			}

			if (iRow < pdt.Rows.Count)
				this.lbMain.SelectedIndex = iRow;

			HideButtons(pbClear, pbCustom);
			this.lbMain.Visible = true;
			Cursor.Current = Cursors.Default;

			this.PPCShowDialog();

			if (this.ButtonPressed == "Accept")
			{
				try
				{
					// SelectedIndex is used as a row index, which relies on the bound list keeping
					// pdt.Rows order.
					ptbCodeField.Text = pdt.Rows[lbMain.SelectedIndex][psCodeCol].ToString();
					if (ptbDescField != null && psDescCol != "")
						ptbDescField.Text = pdt.Rows[lbMain.SelectedIndex][psDescCol].ToString();
					return true;
				}
				catch
				{
					piMessage.Show("Error displaying list, check columns in list");
				}
			}

			if (this.ButtonPressed == "Clear")
			{
				ptbCodeField.Text = "";
				if (ptbDescField != null)
					ptbDescField.Text = "";
				return true;
			}

			if (this.ButtonPressed == "Custom")
			{
				string sCustom = "";
				// Custom text is capped at the description box's MaxLength; a cancelled or empty
				// entry falls through to return false.
				if (piKeyboard.Show("ENTER CUSTOM TEXT:", ref sCustom, ptbDescField.MaxLength) && sCustom != "")
				{
					ptbCodeField.Text = "__CUSTOM";
					if (ptbDescField != null)
						ptbDescField.Text = sCustom;
					return true;

				}
			}

			// Cancel, a failed Accept, an abandoned custom entry or an externally ended wait all
			// return false.
			return false;
		}

		/// <summary>
		/// With both options, four narrow buttons replace the three-button row; with one option the
		/// middle bClear is relabelled, and that label decides what bClear_Click reports.
		/// </summary>
		private void HideButtons(bool pbClear, bool pbCustom)
		{
			if (pbClear && pbCustom)
			{
				this.bAccept.Visible = false;
				this.bClear.Visible = false;
				this.bCancel.Visible = false;
				this.bAccept2.Visible = true;
				this.bCustom.Visible = true;
				this.bClear2.Visible = true;
				this.bCancel2.Visible = true;
				return;
			}
			this.bAccept2.Visible = false;
			this.bCustom.Visible = false;
			this.bClear2.Visible = false;
			this.bCancel2.Visible = false;
			this.bAccept.Visible = true;
			this.bCancel.Visible = true;
			if (pbClear || pbCustom)
			{
				this.bClear.Visible = true;
				this.bClear.Text = pbClear ? "Clear" : "Custom";
			}
			else
				this.bClear.Visible = false;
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
			this.lbMain = new System.Windows.Forms.ListBox();
			this.listItem1 = new System.Windows.Forms.ListViewItem();
			this.listItem2 = new System.Windows.Forms.ListViewItem();
			this.bAccept = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.bClear = new System.Windows.Forms.Button();
			this.bClear2 = new System.Windows.Forms.Button();
			this.bCancel2 = new System.Windows.Forms.Button();
			this.bAccept2 = new System.Windows.Forms.Button();
			this.bCustom = new System.Windows.Forms.Button();
			// 
			// lbMain
			// 
			this.lbMain.BackColor = System.Drawing.SystemColors.Window;
			this.lbMain.DataSource = null;
			this.lbMain.DisplayMember = null;
			this.lbMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.lbMain.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lbMain.ItemHeight = 26;
			this.lbMain.Items.Add(this.listItem1);
			this.lbMain.Items.Add(this.listItem2);
			this.lbMain.Location = new System.Drawing.Point(-1, 1);
			this.lbMain.SelectedIndex = -1;
			this.lbMain.Size = new System.Drawing.Size(242, 234);
			this.lbMain.Text = "listBoxEx1";
			this.lbMain.TopIndex = 0;
			// 
			// listItem1
			// 
			this.listItem1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.listItem1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.listItem1.Text = "";
			// 
			// listItem2
			// 
			this.listItem2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.listItem2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.listItem2.Text = "";
			// 
			// bAccept
			// 
			this.bAccept.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bAccept.Location = new System.Drawing.Point(-1, 234);
			this.bAccept.Size = new System.Drawing.Size(83, 46);
			this.bAccept.Text = "Accept";
			this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
			// 
			// bCancel
			// 
			this.bCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bCancel.Location = new System.Drawing.Point(162, 234);
			this.bCancel.Size = new System.Drawing.Size(80, 46);
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// bClear
			// 
			this.bClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bClear.Location = new System.Drawing.Point(80, 234);
			this.bClear.Size = new System.Drawing.Size(84, 46);
			this.bClear.Text = "Clear";
			this.bClear.Click += new System.EventHandler(this.bClear_Click);
			// 
			// bClear2
			// 
			this.bClear2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bClear2.Location = new System.Drawing.Point(122, 234);
			this.bClear2.Size = new System.Drawing.Size(62, 46);
			this.bClear2.Text = "Clear";
			this.bClear2.Click += new System.EventHandler(this.bClear_Click);
			// 
			// bCancel2
			// 
			this.bCancel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bCancel2.Location = new System.Drawing.Point(182, 234);
			this.bCancel2.Size = new System.Drawing.Size(60, 46);
			this.bCancel2.Text = "Cancel";
			this.bCancel2.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// bAccept2
			// 
			this.bAccept2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bAccept2.Location = new System.Drawing.Point(-1, 234);
			this.bAccept2.Size = new System.Drawing.Size(60, 46);
			this.bAccept2.Text = "Accept";
			this.bAccept2.Click += new System.EventHandler(this.bAccept_Click);
			// 
			// bCustom
			// 
			this.bCustom.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.bCustom.Location = new System.Drawing.Point(57, 234);
			this.bCustom.Size = new System.Drawing.Size(67, 46);
			this.bCustom.Text = "Custom";
			this.bCustom.Click += new System.EventHandler(this.bCustom_Click);
			// 
			// fPPCList
			// 
			this.ClientSize = new System.Drawing.Size(240, 278);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bCancel2);
			this.Controls.Add(this.bClear2);
			this.Controls.Add(this.bClear);
			this.Controls.Add(this.bAccept);
			this.Controls.Add(this.lbMain);
			this.Controls.Add(this.bAccept2);
			this.Controls.Add(this.bCustom);
			this.Location = new System.Drawing.Point(250, 50);
			this.Text = "Start";
		}

		private void bAccept_Click(object sender, System.EventArgs e)
		{
			// The selection must be a real item, since ShowList indexes the table with it after
			// the dialog ends.
			if (lbMain.SelectedIndex < 0 || lbMain.SelectedIndex > lbMain.Items.Count - 1)
			{
				piMessage.Show("You must select an item before pressing Accept.", "No Item Selected");
				return;
			}
			this.ButtonPressed = "Accept";
			this.CloseForm();
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			this.ButtonPressed = "Cancel";
			this.CloseForm();
		}

		private void bClear_Click(object sender, System.EventArgs e)
		{
			// The pressed button's label (bClear's is set by HideButtons to Clear or Custom) is
			// reported, so ShowList handles the result as that option.
			this.ButtonPressed = ((Button)sender).Text;
			this.CloseForm();
		}

		private void bCustom_Click(object sender, System.EventArgs e)
		{
			this.ButtonPressed = "Custom";
			this.CloseForm();
		}
	}
}
