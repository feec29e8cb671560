/*
 * Shows an on-screen keyboard as a modal dialog and returns the typed text to the caller. The
 * constructor builds the form once: it sizes the keys from Main.MainForm, lays out one button per
 * character of the row strings, and adds the OK and Cancel buttons. Each GetInput call then places
 * the reused form at the bottom of the main form, resets _cancel and shows it. Every key click
 * edits the shared text box _tb at its caret. After the dialog closes, _cancel tells GetInput
 * whether the input was accepted.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace GenLib.Forms
{
    public class fWCEKeyboard
    {
        /// <summary>
        /// Set back to false before each showing and set to true only by Cancel, so after
        /// ShowDialog returns, false means the input was accepted.
        /// </summary>
        bool _cancel;
        /// <summary>
        /// btn_Click tells special keys apart by comparing a button's Text with these labels, so no
        /// character key may have the same text as either one.
        /// </summary>
        const string _keyEnter = "Enter";
        const string _keyBackspc = "¬";

        /// <summary>
        /// Built once and reused across GetInput calls; each call seeds _tb from its caller.
        /// </summary>
        Form kform = new Form();
        TextBox _tb = new TextBox();

        public fWCEKeyboard()
        {
            int lFormWidth = Main.MainForm.Size.Width;
            int lFormHeight = Main.MainForm.Size.Height;
            int iButtonW, iButtonH, iButtonSpacing, iRow2Indent;
            int iTop, iLeft, j;
            int xpos = 0;
            int xposmax = 0, yposmax = 0;
            Button bNew, bAccept, bClose;

            ArrayList lRows = new ArrayList();
            int[] lArrpos =  {0, 0, 0, 0, 0};

            // Provisional size: 90% of the main form's height plus 75 for the text box; the final
            // Width and Height set at the end of the constructor replace it.
            kform.ClientSize = new Size(lFormWidth, (int)Math.Floor(lFormHeight * 0.9) + 75);
            kform.FormBorderStyle = FormBorderStyle.FixedSingle;
            kform.Text = string.Empty;
            kform.ControlBox = false;
            kform.ShowInTaskbar = false;

            _tb.Location = new System.Drawing.Point(0, 0);
            _tb.Font = new System.Drawing.Font("Verdana", 12, FontStyle.Bold);
            _tb.Multiline = true;
            _tb.Size = new System.Drawing.Size(lFormWidth, 75);
            _tb.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;

            // With a 800x600 main form, keys are 800/12 = 66 wide and floor(540)/12 = 45 high, and
            // each row indent step is 33.
            iButtonW = lFormWidth / 12;
            iButtonH = (int)Math.Floor(lFormHeight * 0.9) / 12;
            iButtonSpacing = iButtonW / 2;
            iRow2Indent = iButtonSpacing;

            iLeft = 10;

            // Each character becomes one key: '<' becomes backspace, '|' becomes Enter and ' '
            // becomes the space bar, and the row's position in this list picks its indent in
            // lArrpos.
            lRows.Add("1234567890-<");
            lRows.Add("QWERTYUIOP|");
            lRows.Add("ASDFGHJKL;'");
            lRows.Add("ZXCVBNM,.?");
            lRows.Add(" ");

            // Staggers the rows; with an indent step of 33 the rows start 0, 33, 66, 99 and 198
            // pixels past iLeft.
            lArrpos[0] = 0;
            lArrpos[1] = iRow2Indent;
            lArrpos[2] = iRow2Indent*2;
            lArrpos[3] = iRow2Indent *3;
            lArrpos[4] = iRow2Indent * 6;

            iTop = _tb.Height + 10;


            j =0;
            foreach(string s1 in lRows)
            {
                xpos = 0;
                string s2 = s1.ToString();
                for (int i = 0; i < s2.Length; i++)
                {
                    char c = s2[i];
                    bNew = new Button();

                    // xpos counts characters rather than pixels, so a wide key does not push later
                    // keys along; the wide keys stay clear of overlaps only because each sits last
                    // in its row.
                    bNew.Location = new Point(iLeft + lArrpos[j] + xpos * iButtonW, iTop + j * iButtonH);
                    bNew.Size = new System.Drawing.Size(iButtonW, iButtonH);
                    bNew.Font = new System.Drawing.Font("Verdana", 12, FontStyle.Bold);

                    if (c =='<')
                    {
                        bNew.Font = new System.Drawing.Font("Symbol", 12, FontStyle.Bold);
                        bNew.Text = _keyBackspc;
                        bNew.Size = new System.Drawing.Size(iButtonW*2, iButtonH);
                    }
                    else if (c == '|')
                    {
                        bNew.Text = _keyEnter;
                        bNew.Size = new System.Drawing.Size(iButtonW * 2, iButtonH);
                    }
                    else if (c == ' ')
                    {
                        bNew.Text = " ";
                        bNew.Size = new System.Drawing.Size(iButtonW * 7, iButtonH);
                    }
                    else
                    {
                        bNew.Text = c.ToString();
                    }
                    // Extents use the full key size before the 1-pixel shrink below; they later
                    // size the form and place OK and Cancel.
                    if (bNew.Location.X + bNew.Size.Width > xposmax)
                    {
                        xposmax = bNew.Location.X + bNew.Size.Width;
                    }
                    if (bNew.Location.Y + bNew.Size.Height > yposmax)
                    {
                        yposmax = bNew.Location.Y + bNew.Size.Height;
                    }


                    bNew.Click += new System.EventHandler(btn_Click);

                    // Shrinking only after the extents are measured leaves a one-pixel gap between
                    // neighbouring keys.
                    bNew.Size = new System.Drawing.Size(bNew.Size.Width - 1, bNew.Size.Height - 1);


                    kform.Controls.Add(bNew);

                    xpos++;

                }
                j++;
            }

            bAccept = new Button();
            bAccept.Text = "OK";
            bAccept.Font = new System.Drawing.Font("Verdana", 11, FontStyle.Bold);
            bAccept.Location = new Point(iLeft, yposmax + 15);
            bAccept.Size = new System.Drawing.Size(100, 30);
            bAccept.Click += new System.EventHandler(bok_Click);

            bClose = new Button();
            bClose.Font = new System.Drawing.Font("Verdana", 11, FontStyle.Bold);
            bClose.Text = "Cancel";
            bClose.Location = new Point(bAccept.Location.X + bAccept.Size.Width + 15, bAccept.Location.Y);
            bClose.Size = bAccept.Size;
            bClose.Click += new System.EventHandler(bcancel_Click);


            kform.Controls.Add(bAccept);
            kform.Controls.Add(bClose);

            // Replaces the provisional size. In the 800-wide example, row 1's backspace starts at
            // 10 + 11*66 = 736 and is 132 wide, so xposmax is 868 and Width is 878.
            kform.Width = xposmax + 10;
            kform.Height = bAccept.Location.Y + bAccept.Size.Height + 30;

            kform.Controls.Add(_tb);
            kform.MaximizeBox = false;
            kform.MinimizeBox = false;
        }

        /// <summary>
        /// Gets input from the keyboard form and checks for buttons pressed.  Returns True if accepted False if cancelled.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool GetInput(TextBox inputField)
        {
            //Get mainform size and current location
            int lFormWidth = Main.MainForm.Size.Width;
            int lFormHeight = Main.MainForm.Size.Height;

            //center keyboard form horizontally and align it with the bottom of the main form
            kform.Location = new Point((lFormWidth - kform.Width) / 2 + Main.MainForm.Location.X, lFormHeight - kform.Height + Main.MainForm.Location.Y);
            // Manual is needed so that ShowDialog keeps the Location computed above instead of
            // choosing its own position.
            kform.StartPosition = FormStartPosition.Manual;
            _tb.Text = inputField.Text;
            _cancel = false;
            GenLib.UI.ColorScheme.Current.ApplyTo(kform);
            // Blocks until OK or Cancel closes the form.
            kform.ShowDialog(Main.MainForm);


            if (!_cancel) { inputField.Text = _tb.Text; return true; } else { return false; }
        }

        public bool GetInput(string caption, ref string pText)
        {
            //Get mainform size and current location
            int lFormWidth = Main.MainForm.Size.Width;
            int lFormHeight = Main.MainForm.Size.Height;

            // Forcing the width to the main form's width makes the centring below place the form
            // exactly at the main form's X.
            kform.Size = new Size(lFormWidth, kform.Size.Height);

            //center keyboard form horizontally and align it with the bottom of the main form
            kform.Location = new Point((lFormWidth - kform.Width) / 2 + Main.MainForm.Location.X, lFormHeight - kform.Height + Main.MainForm.Location.Y);
            kform.StartPosition = FormStartPosition.Manual;

            kform.Text = caption;
            // pText is written back only on accept, so a cancel leaves the caller's string
            // unchanged.
            _tb.Text = pText;
            _cancel = false;
            GenLib.UI.ColorScheme.Current.ApplyTo(kform);
            kform.ShowDialog(Main.MainForm);


            if (!_cancel) { pText = _tb.Text; return true; } else { return false; }
        }

        /// <summary>
        /// Event handler for when any button is pressed
        /// </summary>
        void btn_Click(object sender, System.EventArgs e)
        {
            Button bNew = (Button)sender;
            // Returns focus to the text box so its caret and selection are where the edit applies.
            _tb.Focus();
            // Checked before the one-character branch, because this label is also one character
            // long.
            if (bNew.Text == _keyBackspc)
            {
                // A selection is deleted as a whole, without also removing a character.
                if (_tb.SelectedText.Length > 0)
                {
                    _tb.SelectedText = "";
                    return;
                }
                int lo;
                lo = _tb.SelectionStart;
                if (lo > 0)
                {
                    // Removes the character before the caret. For "abc" with the caret at 2, the
                    // text becomes "ac" and the caret moves to 1. At the end of the text, the
                    // caret stays at the end. With the caret at 0, nothing happens.
                    if (lo < _tb.Text.Length)
                    {
                        _tb.Text = _tb.Text.Substring(0, lo - 1) + _tb.Text.Substring(lo);
                        _tb.SelectionStart = lo - 1;
                        return;
                    }
                    _tb.Text = _tb.Text.Substring(0, lo - 1);
                    _tb.SelectionStart = _tb.Text.Length;
                    return;
                }

            }
            else if (bNew.Text.Length == 1)
            {
                _tb.SelectedText = bNew.Text;
                return;
            }
            else if (bNew.Text == _keyEnter)
            {
                // Inserts the two characters exactly in the order written, replacing any
                // selection.
                _tb.SelectedText = "\r\n";
            }
        }

        /// <summary>
        /// Event handler for when the Accept button is pressed
        /// </summary>
        void bok_Click(object sender, System.EventArgs e)
        {
            // Closes without setting _cancel, so GetInput reports acceptance.
            kform.Close();
        }

        /// <summary>
        /// Event handler for when the Cancel button is pressed
        /// </summary>
        void bcancel_Click(object sender, System.EventArgs e)
        {
            _cancel = true;
            kform.Close();
        }
    }
}
