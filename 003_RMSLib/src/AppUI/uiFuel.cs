/*
 * Runs a browser and editor for fuel stops over the rows of AppVars.dataFuel.DataTable, showing
 * one row at a time. _iRow holds the index of the shown row, and _sMode holds "view", "add" or
 * "update". ChangeMode sets which fields and buttons are enabled and how Save and New are
 * labelled, while RefreshData copies the row at _iRow into the text boxes. The form assigns the
 * controls before Initialise; the first, last, back, cancel, record number and title controls may
 * stay null. Saves and deletes go through rqFuel, and both list updates and session clears reset
 * the screen to view mode.
 */
using System;
using GenLib.Utils;
using GenLib.ElvoRix;
using RMSLib.App;
using RMSLib.AppUI;
using RMSLib.AppData;
using RMSLib.AppRequests;
using GenLib.Forms;
using System.Windows.Forms;
using System.Data;

namespace RMSLib.AppUI
{
    public class uiFuel
    {
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;
        public delegate void RefreshDelegate();
        /// <summary>
        /// Raised at the end of every ChangeMode, after buttons, labels and _sMode are set.
        /// </summary>
        public static event RefreshDelegate OnRefreshData;

        #region "GUI objects"

        public static TextBox tbOdometer = null;
        public static TextBox tbCost = null;
        public static TextBox tbLitres = null;
        public static TextBox tbReceipt = null;
        public static TextBox tbLocation = null;
        /// <summary>
        /// Holds the vendor_no of the chosen location; RefreshData looks this code up in the static
        /// fuel table to get its description back.
        /// </summary>
        private static TextBox _tbLocationCode = new TextBox();
        public static TextBox tbDateTime = null;
        public static TextBox tbRecNo = null;
        public static Control bPrev = null;
        public static Control bNext = null;
        public static Control bSave = null;
        public static Control bNew = null;
        public static Control bFirst = null;
        public static Control bLast = null;
        public static Control bBack = null;
        public static Control bCancel = null;
        public static Control lblTitle = null;

        #endregion

        #region "GUI events"

        public static void Initialise()
        {
            bPrev.Click += new EventHandler(bPrev_Click);
            bNext.Click += new EventHandler(bNext_Click);
            bNew.Click += new EventHandler(bNew_Click);
            bSave.Click += new EventHandler(bSave_Click);
            if (bFirst != null)
                bFirst.Click += new EventHandler(bFirst_Click);

            if (bLast != null)
                bLast.Click += new EventHandler(bLast_Click);

            if (bCancel != null)
                bCancel.Click += new EventHandler(bCancel_Click);

            if (bBack != null)
                bBack.Click += new EventHandler(bBack_Click);

            // Numeric fields use the number pad in integer or float mode, while the receipt uses
            // the on-screen keyboard, which closes when it loses focus.
            piNumberPad.SetField("Enter Odometer Reading:", tbOdometer, "integer");
            piNumberPad.SetField("Enter Total Cost of Fuel:", tbCost, "float");
            piNumberPad.SetField("Enter Fuel (in Litres):", tbLitres, "float");

            tbReceipt.Click += new EventHandler(tbReceipt_Click);

            // Starts on the newest row. With an empty table this gives -1, which RefreshData
            // treats as no record.
            _iRow = AppVars.dataFuel.DataTable.Rows.Count - 1;
            ClearFields();
            ChangeMode("view");
            RefreshData();
            aEvents.UpdateLists += new aEvents.EventDelegate(SetLists);
            aSession.OnClear += new aSession.OnClearDelegate(aSession_OnClear);
        }

        private static void tbReceipt_Click(object sender, EventArgs e)
        {
            GenLib.Forms.OnScreenKeyboard.Options opt = new GenLib.Forms.OnScreenKeyboard.Options();
            opt.DismissOnLostFocus = true;
            OnScreenKeyboard.Show(tbReceipt, uiMain.fMain, opt); 
        }

        public static void SetLists()
        {
                // Each rebind also calls RefreshData(true), which switches back to view mode, so
                // an add or update in progress is dropped and the shown row is reloaded.
                piList.SetField("PLEASE SELECT THE LOCATION", _tbLocationCode, tbLocation, dStaticList.DataSet.Tables["fuel"], "vendor_no", "description", true, false);
                RefreshData(true);
            
        }

        #endregion

        #region "Class objects"

        /// <summary>
        /// Read live on every use, so adds and deletes are reflected at once in titles, bounds
        /// checks and button states.
        /// </summary>
        private static int NumFuel { get { return (AppVars.dataFuel.DataTable.Rows.Count); } }

        #endregion

        #region "Class variables"

        /// <summary>
        /// Either -1, meaning no record, or an index from 0 to NumFuel - 1.
        /// </summary>
        static int _iRow = -1;
        static string _sMode = "view";

        #endregion

        #region "Methods"

        private static void ClearFields()
        {
            _tbLocationCode.Text = "";
            tbLocation.Text = "";
            tbCost.Text = "";
            tbOdometer.Text = "";
            tbLitres.Text = "";
            tbReceipt.Text = "";
            tbDateTime.Text = "";
            if (tbRecNo != null)
                tbRecNo.Text = "";
        }

        private static void RefreshTitle()
        {
            // For example, with _iRow 2 and five rows the title reads "Fuel Stops - 3 of 5".
            if (lblTitle != null) { lblTitle.Text = "Fuel Stops - " + (NumFuel == 0 ? "Press Add to create a fuel stop" : (_iRow + 1).ToString() + " of " + NumFuel.ToString()); }
        }

        private static void ChangeMode(string psMode)
        {
            // The input fields are enabled while a stop is added or updated.
            bool lbEnabled = (psMode == "add" || psMode == "update");

            if (psMode == "view")
            {
                RefreshTitle();
            }
            else
            {
                if (lblTitle != null) { lblTitle.Text = "Fuel Stops - New Record"; }
            }

            tbLocation.Enabled = lbEnabled;
            tbCost.Enabled = lbEnabled;
            tbLitres.Enabled = lbEnabled;
            tbReceipt.Enabled = lbEnabled;
            tbOdometer.Enabled = lbEnabled;

            // Navigation works only while viewing and only when at least one row exists.
            if (psMode == "view" && NumFuel > 0)
            {
                bPrev.Enabled = true;
                bNext.Enabled = true;
                if (bFirst != null)
                    bFirst.Enabled = true;

                if (bLast != null)
                    bLast.Enabled = true;
            }
            else
            {
                bPrev.Enabled = false;
                bNext.Enabled = false;
                if (bFirst != null)
                    bFirst.Enabled = false;

                if (bLast != null)
                    bLast.Enabled = false;
            }

            if (psMode == "view")
            {
                // With UpdateFuel on, Save is labelled Update and needs a row to act on. With it
                // off, Save stays disabled in view, so saved stops cannot be edited.
                if (GenLib.Config.Vars.UpdateFuel)
                {
                    bSave.Text = "Update";
                    bNew.Text = "New";
                    bNew.Enabled = true;
                    if (AppVars.dataFuel.DataTable.Rows.Count > 0)
                    {
                        bSave.Enabled = true;
                    }
                    else
                    {
                        bSave.Enabled = false;
                    }
                }
                else
                {
                    bNew.Enabled = true;
                    bSave.Enabled = false;
                }
            }
            else if (psMode == "add")
            {
                // New is relabelled Delete but stays disabled during an add, so the delete branch
                // of bNew_Click is reachable only from update mode.
                if (GenLib.Config.Vars.UpdateFuel)
                {
                    bNew.Text = "Delete";
                    bNew.Enabled = false;
                    bSave.Text = "Save";
                    bSave.Enabled = true;
                }
                else
                {
                    bNew.Enabled = false;
                    bSave.Enabled = true;
                }
                // Clears the fields last, so a new record always starts blank.
                ClearFields();
            }
            else if (psMode == "update")
            {
                bNew.Text = "Delete";
                bNew.Enabled = true;
                bSave.Text = "Save";
                bSave.Enabled = true;
            }

            if (psMode == "add" || psMode == "update")
            {
                // With no separate Cancel control, Back is relabelled Cancel during editing and
                // bBack_Click then abandons the edit. When a Cancel control exists, Back is
                // disabled instead.
                if (bBack != null && bCancel == null)
                    bBack.Text = "Cancel";

                if (bCancel != null)
                {
                    bCancel.Enabled = true;
                    if (bBack != null)
                        bBack.Enabled = false;
                }
            }
            else
            {
                if (bBack != null && bCancel == null)
                    bBack.Text = "Back";

                if (bCancel != null)
                {
                    bCancel.Enabled = false;
                    if (bBack != null)
                        bBack.Enabled = true;
                }
            }

            _sMode = psMode;

            if (OnRefreshData != null) { OnRefreshData(); }
            uiMain.ColorScheme.ApplyTo(tbLocation.Parent);
        }

        public static void RefreshData()
        {
            RefreshData(false);
        }

        public static void RefreshData(bool pbRefreshButtons)
        {
            // If no row is selected but rows exist, the newest is chosen; for example, _iRow -1
            // with four rows becomes 3.
            if (_iRow < 0 && NumFuel > 0) { _iRow = NumFuel - 1; }

            if (_iRow < 0 || NumFuel == 0)
            {
                ClearFields();
            }
            else
            {
                DataRow r = AppVars.dataFuel.DataTable.Rows[_iRow];
                _tbLocationCode.Text = r[dFuel.Fields.Location.ToString()].ToString();

                // An empty location is shown when the vendor code has no match in the static fuel
                // table.
                DataRow found = General.DataTableSearch(dStaticList.DataSet.Tables["fuel"], "vendor_no", _tbLocationCode.Text);
                if (found != null)
                    tbLocation.Text = found["description"].ToString();
                else
                    tbLocation.Text = "";

                tbCost.Text = r[dFuel.Fields.Cost.ToString()].ToString();
                tbOdometer.Text = r[dFuel.Fields.Odometer.ToString()].ToString();
                tbLitres.Text = r[dFuel.Fields.Litres.ToString()].ToString();
                tbReceipt.Text = r[dFuel.Fields.Receipt.ToString()].ToString();

                if (tbRecNo != null)
                    tbRecNo.Text = int.Parse(r[dFuel.Fields.JobNo.ToString()].ToString()).ToString("000");

                DateTime dt = General.FromProgressDateTime(r[dFuel.Fields.DateTime.ToString()].ToString());
                tbDateTime.Text = dt.ToShortDateString() + " " + dt.ToLongTimeString();
            }

            RefreshTitle();

            // Navigation calls pass false, which keeps the current mode; true forces view mode and
            // resets the buttons.
            if (pbRefreshButtons)
            {
                ChangeMode("view");
            }
        }
        

        #endregion

        #region "GUI events"

        private static void bPrev_Click(object sender, EventArgs e)
        {
            // The bounds check makes Prev a no-op on the first row, because the button itself
            // stays enabled.
            if (_iRow > 0)
            {
                _iRow--;
                RefreshData();
            }
        }

        private static void bNext_Click(object sender, EventArgs e)
        {
            if (_iRow < (NumFuel - 1))
            {
                _iRow++;
                RefreshData();
            }
        }

        private static void bNew_Click(object sender, EventArgs e)
        {
            if (_sMode == "view")
            {
                ChangeMode("add");
            }
            else
            {
                // Delete mode: the row is removed through rqFuel using its JobNo, and is also
                // deleted locally.
                DataRow r = AppVars.dataFuel.DataTable.Rows[_iRow];
                rqFuel.Delete(r[dFuel.Fields.JobNo.ToString()].ToString());
                r.Delete();
                // AcceptChanges drops the deleted row from Rows, so the count and later indexes
                // shift before _iRow is clamped.
                AppVars.dataFuel.DataTable.AcceptChanges();

                // Keeps _iRow in range. For example, deleting index 2 of three rows leaves two, so
                // _iRow becomes 1; deleting the only row gives -1, and RefreshData then clears the
                // fields.
                if (_iRow >= AppVars.dataFuel.DataTable.Rows.Count) { _iRow = AppVars.dataFuel.DataTable.Rows.Count - 1; }
                RefreshData();
                ChangeMode("view");
            }
        }

        private static void bSave_Click(object sender, EventArgs e)
        {
            if (_sMode == "add" || _sMode == "update")
            {
                string lsJobNo = "";
                string error = "";
                if (_sMode == "add")
                {
                    // A new stop's JobNo follows the highest one in use, so a number freed by a
                    // delete is not handed out again over an existing row.
                    int liNext = 0;
                    foreach (DataRow dr in AppVars.dataFuel.DataTable.Rows)
                    {
                        int liNo;
                        if (int.TryParse(dr[dFuel.Fields.JobNo.ToString()].ToString(), out liNo) && liNo >= liNext)
                            liNext = liNo + 1;
                    }
                    lsJobNo = liNext.ToString();
                }
                else
                {
                    lsJobNo = AppVars.dataFuel.DataTable.Rows[_iRow][dFuel.Fields.JobNo.ToString()].ToString();
                }
                // The timestamp is taken in UTC and passed in the Progress date format.
                if (rqFuel.Add(_tbLocationCode.Text, tbOdometer.Text, tbCost.Text, tbReceipt.Text, tbLitres.Text, lsJobNo, General.ToProgressDateTime(DateTime.UtcNow), ref error))
                {
                    // After either an add or an update, the screen moves to the last row.
                    _iRow = NumFuel - 1;
                    RefreshData();
                    ChangeMode("view");
                }
                else
                {
                    aError.Show(error, "Unable to add fuel stop");
                }
            }
            else
            {
                // In view mode this button is labelled Update, and pressing it starts update mode
                // without saving.
                ChangeMode("update");
            }
        }

        private static void bBack_Click(object sender, EventArgs e)
        {
            // Back does two jobs: during editing it discards the edit and reloads the row,
            // otherwise it raises Close.
            if (_sMode == "add" || _sMode == "update")
            {
                RefreshData();
                ChangeMode("view");
            }
            else
            {
                if (Close != null) { Close(); }
            }
        }

        private static void bCancel_Click(object sender, EventArgs e)
        {
            RefreshData();
            ChangeMode("view");
        }

        private static void bFirst_Click(object sender, EventArgs e)
        {
            // Uses -1 on an empty table so RefreshData clears the fields instead of indexing.
            if (NumFuel > 0)
                _iRow = 0;
            else
                _iRow = -1;
            RefreshData();
        }

        private static void bLast_Click(object sender, EventArgs e)
        {
            // Gives -1 when there are no rows, which RefreshData handles.
            _iRow = NumFuel - 1;
            RefreshData();
        }

        private static void aSession_OnClear()
        {
            // A session clear reloads the current row and forces view mode.
            RefreshData();
            ChangeMode("view");
        }

        #endregion

    }
}
