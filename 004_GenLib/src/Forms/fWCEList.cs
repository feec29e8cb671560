/*
 * Shows a modal pick list built from a DataTable and writes the user's choice back into
 * caller-supplied code and description text boxes. ShowList checks its inputs, binds the table,
 * preselects the row whose code matches the code field, picks a button layout and can start an
 * auto-accept countdown. Each button handler records a label in ButtonPressed and closes the form.
 * After ShowDialog returns, ShowList turns that label into text-box updates and its boolean
 * result. The one-second timer counts down and, when time runs out, accepts through the same
 * handler as the Accept button.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using GenLib.Utils;

namespace GenLib.Forms
{
    public class fWCEList : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button bAccept;
        public System.Windows.Forms.ListBox lbMain;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bClear;
        private System.Windows.Forms.Button bClear2;
        private System.Windows.Forms.Button bCancel2;
        private System.Windows.Forms.Button bAccept2;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bCustom;
        /// <summary>
        /// Reset to "" on each ShowList call; any value other than "Accept", "Clear" or "Custom"
        /// makes ShowList return false.
        /// </summary>
        public string ButtonPressed = "";

        /// <summary>
        /// DateTime.MaxValue means that no countdown is running, and timer1_Tick returns at once
        /// while it holds.
        /// </summary>
        private DateTime m_autoSelectTime = DateTime.MaxValue;


        public fWCEList()
        {
            InitializeComponent();

            GenLib.Utils.UI.CenterForm(this);
            UI.ColorScheme.Current.ApplyTo(this);          
        }

        public bool ShowList(string psTitle, System.Windows.Forms.TextBox ptbCodeField, System.Windows.Forms.TextBox ptbDescField, System.Data.DataTable pdt, string psCodeCol, string psDescCol, bool pbClear, bool pbCustom, int autoSelectTimeOutInSec)
        {
            //Check for some errors first
            if (pbCustom & (ptbDescField == null)) 
            {
                ElvoRix.piMessage.Show("Unable to show custom text field without description field", "Unable to show list");
                return false;
            }
            if(pdt == null || pdt.Rows.Count == 0) 
            {
                ElvoRix.piMessage.Show("List contains no items", "Unable to show list");
                return false;
            }

            
            ButtonPressed = "";
            Cursor.Current = Cursors.WaitCursor;

            //setup list
            this.Text = psTitle;
            lbMain.Visible = false;
            lbMain.DataSource = null;
            lbMain.DataSource = pdt;
            
            // Without a description column, the list shows the codes themselves.
            if(psDescCol == "") { lbMain.DisplayMember = psCodeCol; }
            else { lbMain.DisplayMember = psDescCol; }

            //set item to selected
            int lIndex = 0;
            // Finds the first row whose code equals the code field's text; codes "A", "B", "C"
            // with "B" entered give 1. The cast needs string values in the code column, and if no
            // row matches, lIndex ends at Rows.Count.
            foreach(System.Data.DataRow dr in pdt.Rows)
            {
                if((string)dr[psCodeCol] == ptbCodeField.Text) { break; }
                lIndex++;
            }

            // With no match, the list keeps whatever selection the binding left.
            if(lIndex < pdt.Rows.Count) { lbMain.SelectedIndex = lIndex; }

            
            HideButtons(pbClear, pbCustom);

            lbMain.Visible = true;
            Cursor.Current = Cursors.Default;

            if (autoSelectTimeOutInSec > 0)
            {
                // A value of 10 sets the deadline 10 seconds from now, and the timer updates the
                // Accept labels every second until then.
                m_autoSelectTime = DateTime.Now + new TimeSpan(0,0,autoSelectTimeOutInSec);

                timer1.Enabled = true;
            }
            else
            {
                m_autoSelectTime = DateTime.MaxValue;
                timer1.Enabled = false;
            }

            // Blocks until a handler closes the form, which sets ButtonPressed first.
            ShowDialog(GenLib.Forms.Main.MainForm);
            timer1.Enabled = false;
            m_autoSelectTime = DateTime.MaxValue;
            this.Close();

            if (ButtonPressed == "Accept")
            {
                // Treats SelectedIndex as an index into pdt.Rows, so it relies on the list showing
                // rows in table order.
                ptbCodeField.Text = pdt.Rows[lbMain.SelectedIndex][psCodeCol].ToString();
                if (ptbDescField != null && psDescCol != "") { ptbDescField.Text = pdt.Rows[lbMain.SelectedIndex][psDescCol].ToString(); }
                return true;
            }
            else if (ButtonPressed == "Clear")
            {
                ptbCodeField.Text = "";
                if (ptbDescField != null) { ptbDescField.Text = ""; }
                return true;
            }
            else if (ButtonPressed == "Custom")
            {
                string lRes = "";
                // An empty result falls through to return false, leaving both fields untouched.
                ElvoRix.piKeyboard.Show("Please input text:", ref lRes, ptbDescField.MaxLength);

                if (lRes != "")
                {
                    // Marks the code field as holding a free-text entry rather than a code from
                    // the table.
                    ptbCodeField.Text = "__CUSTOM";
                    if (ptbDescField != null) { ptbDescField.Text = lRes; }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks one of two button rows: with both options, a four-button row; otherwise a
        /// three-button row whose middle button, bClear, is relabelled or hidden.
        /// </summary>
        private void HideButtons(bool pbClear, bool pbCustom)
        {
            //hide buttons depending on selection
            if (pbClear & pbCustom)
            {
                bAccept.Visible = false;
                bClear.Visible = false;
                bClear.Text = "Clear";
                bCancel.Visible = false;

                bAccept2.Visible = true;
                bCustom.Visible = true;
                bClear2.Visible = true;
                bCancel2.Visible = true;
            }
            else
            {
                bAccept2.Visible = false;
                bCustom.Visible = false;
                bClear2.Visible = false;
                bCancel2.Visible = false;

                bAccept.Visible = true;
                bCancel.Visible = true;
                if (pbClear | pbCustom)
                {
                    bClear.Visible = true;
                    // Only one of the two flags is true here: clear only gives "Clear", custom
                    // only gives "Custom".
                    bClear.Text = (pbClear & !pbCustom ? "Clear" : "Custom");
                }
                else
                {
                    bClear.Visible = false;

                }
            }
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose( disposing );
        }

    
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            ""}, -1, System.Drawing.SystemColors.ControlText, System.Drawing.Color.Empty, new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold));
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            ""}, -1, System.Drawing.SystemColors.ControlText, System.Drawing.Color.Empty, new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold));
            this.lbMain = new System.Windows.Forms.ListBox();
            this.bAccept = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.bClear = new System.Windows.Forms.Button();
            this.bClear2 = new System.Windows.Forms.Button();
            this.bCancel2 = new System.Windows.Forms.Button();
            this.bAccept2 = new System.Windows.Forms.Button();
            this.bCustom = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lbMain
            // 
            this.lbMain.BackColor = System.Drawing.SystemColors.Window;
            this.lbMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.lbMain.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lbMain.ItemHeight = 29;
            this.lbMain.Items.AddRange(new object[] {
            listViewItem1,
            listViewItem2});
            this.lbMain.Location = new System.Drawing.Point(4, 4);
            this.lbMain.Name = "lbMain";
            this.lbMain.Size = new System.Drawing.Size(524, 323);
            this.lbMain.TabIndex = 0;
            // 
            // bAccept
            // 
            this.bAccept.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bAccept.Location = new System.Drawing.Point(48, 336);
            this.bAccept.Name = "bAccept";
            this.bAccept.Size = new System.Drawing.Size(144, 48);
            this.bAccept.TabIndex = 7;
            this.bAccept.Text = "Accept";
            this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
            // 
            // bCancel
            // 
            this.bCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bCancel.Location = new System.Drawing.Point(352, 336);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(144, 48);
            this.bCancel.TabIndex = 6;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bClear
            // 
            this.bClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bClear.Location = new System.Drawing.Point(200, 336);
            this.bClear.Name = "bClear";
            this.bClear.Size = new System.Drawing.Size(144, 48);
            this.bClear.TabIndex = 5;
            this.bClear.Text = "Clear";
            this.bClear.Click += new System.EventHandler(this.bClear_Click);
            // 
            // bClear2
            // 
            this.bClear2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bClear2.Location = new System.Drawing.Point(272, 336);
            this.bClear2.Name = "bClear2";
            this.bClear2.Size = new System.Drawing.Size(120, 48);
            this.bClear2.TabIndex = 2;
            this.bClear2.Text = "Clear";
            this.bClear2.Click += new System.EventHandler(this.bClear_Click);
            // 
            // bCancel2
            // 
            this.bCancel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bCancel2.Location = new System.Drawing.Point(400, 336);
            this.bCancel2.Name = "bCancel2";
            this.bCancel2.Size = new System.Drawing.Size(128, 48);
            this.bCancel2.TabIndex = 3;
            this.bCancel2.Text = "Cancel";
            this.bCancel2.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bAccept2
            // 
            this.bAccept2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bAccept2.Location = new System.Drawing.Point(8, 336);
            this.bAccept2.Name = "bAccept2";
            this.bAccept2.Size = new System.Drawing.Size(128, 48);
            this.bAccept2.TabIndex = 4;
            this.bAccept2.Text = "Accept";
            this.bAccept2.Click += new System.EventHandler(this.bAccept_Click);
            // 
            // bCustom
            // 
            this.bCustom.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold);
            this.bCustom.Location = new System.Drawing.Point(144, 336);
            this.bCustom.Name = "bCustom";
            this.bCustom.Size = new System.Drawing.Size(120, 48);
            this.bCustom.TabIndex = 1;
            this.bCustom.Text = "Custom";
            this.bCustom.Click += new System.EventHandler(this.bCustom_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // fWCEList
            // 
            this.ClientSize = new System.Drawing.Size(534, 388);
            this.Controls.Add(this.lbMain);
            this.Controls.Add(this.bCustom);
            this.Controls.Add(this.bClear2);
            this.Controls.Add(this.bCancel2);
            this.Controls.Add(this.bAccept2);
            this.Controls.Add(this.bClear);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bAccept);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Location = new System.Drawing.Point(250, 50);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fWCEList";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "fList";
            this.ResumeLayout(false);

        }
        #endregion

        private void bAccept_Click(object sender, System.EventArgs e)
        {
            // Blocks acceptance with no selection; the timer sets a selection before calling this,
            // so auto-accept always passes.
            if(lbMain.SelectedIndex < 0 || lbMain.SelectedIndex > lbMain.Items.Count -1) 
            {
                ElvoRix.piMessage.Show("You must select an item before pressing Accept.", "No Item Selected");
                return;
            }
            ButtonPressed = "Accept";
            this.Close();
        }

        private void bCancel_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = "Cancel";
            this.Close();
        }

        private void bClear_Click(object sender, System.EventArgs e)
        {
            // ButtonPressed takes bClear's current label, so the relabelling in HideButtons
            // decides whether ShowList clears the fields or asks for custom text.
            ButtonPressed = bClear.Text;
            this.Close();
        }

        private void bCustom_Click(object sender, System.EventArgs e)
        {
            ButtonPressed = "Custom";
            this.Close();
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            if (m_autoSelectTime == DateTime.MaxValue) { return; }

            // The label shows whole seconds, truncated: 9.6 seconds left shows "Accept (9)".
            TimeSpan ts = (m_autoSelectTime - DateTime.Now);

            if (ts.TotalSeconds > 0)
            {
                //update
                string s = string.Format("Accept ({0})", (int)ts.TotalSeconds);

                bAccept.Text = s;
                bAccept2.Text = s;
                
            }
            else
            {
                //select first item
                if (lbMain.SelectedIndex < 0 || lbMain.SelectedIndex > lbMain.Items.Count - 1)
                {
                    // Falls back to the first item so that the guard in bAccept_Click passes and
                    // does not show its message on every tick.
                    lbMain.SelectedIndex = 0;
                }

                //accept
                bAccept_Click(null, System.EventArgs.Empty);
            }
        }
    }
}
