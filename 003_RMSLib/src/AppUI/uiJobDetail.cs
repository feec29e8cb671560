using System;
using GenLib.ElvoRix;
using RMSLib.AppData;
using RMSLib.App;
using RMSLib.AppUI;
using GenLib.Utils;


namespace RMSLib.AppUI
{

    public class uiJobDetail
    {
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;
        public delegate void OnRefreshDataDelegate();
        public static event OnRefreshDataDelegate OnRefreshData;

        #region "GUI objects"

        public static System.Windows.Forms.TextBox tbJobDescription;
        public static System.Windows.Forms.Control bnSign;
        public static System.Windows.Forms.Control bnPrev;
        public static System.Windows.Forms.Control bnNext;
        public static System.Windows.Forms.Control bnJobFail;
        public static System.Windows.Forms.Control bnJobNote;
        public static System.Windows.Forms.Control bnBinON;
        public static System.Windows.Forms.Control bnBinOFF;
        public static System.Windows.Forms.Control bnBack;
        public static System.Windows.Forms.Control bnPay;
        public static System.Windows.Forms.Control bnTipStop;
        public static System.Windows.Forms.Control lblNextStop;
        public static System.Windows.Forms.Control bnComplete;
        /// <summary>
        /// These four boxes are never shown; pickers fill them with a reason code and its
        /// description, which are then copied onto the stop.
        /// </summary>
        private static System.Windows.Forms.TextBox _tbJobNoteCode = new System.Windows.Forms.TextBox();
        private static System.Windows.Forms.TextBox _tbJobNoteText = new System.Windows.Forms.TextBox();
        private static System.Windows.Forms.TextBox _tbJobFailCode = new System.Windows.Forms.TextBox();
        private static System.Windows.Forms.TextBox _tbJobFailText = new System.Windows.Forms.TextBox();
        public static System.Windows.Forms.TextBox txtDrvDocketNum;
        #endregion

        #region "Stop Requests and To dos"
        /// <summary>
        /// Set by RefreshData from BulkJobStatus and the stop's signature and payment needs, before
        /// OnRefreshData is raised.
        /// </summary>
        public static bool ReqBinOn = false;
        public static bool ReqBinOff = false;
        public static bool ReqTipStop = false;
        public static bool ReqSignature = false;
        public static bool ReqPayment = false;

        public static bool TodoBinOn = false;
        public static bool TodoBinOff = false;
        public static bool TodoTipStop = false;
        public static bool TodoSignature = false;
        public static bool TodoPayment = false;
        #endregion

        public static void Initialise()
        {
            bnBinON.Click += new System.EventHandler(bnBinON_Click);
            bnBinOFF.Click += new System.EventHandler(bnBinOFF_Click);
            
            if (bnBack != null)
            {
                bnBack.Click += new System.EventHandler(bnBack_Click);
            }
            
            bnTipStop.Click += new System.EventHandler(bnTipStop_Click);
            bnNext.Click += new System.EventHandler(bnNext_Click);
            bnPrev.Click += new System.EventHandler(bnPrev_Click);
            bnSign.Click += new System.EventHandler(bnSign_Click);
            bnPay.Click += new System.EventHandler(bnPay_Click);
            bnJobNote.Click += new System.EventHandler(bnJobNote_Click);
            bnJobFail.Click += new System.EventHandler(bnJobFail_Click);
            bnComplete.Click += new EventHandler(bnComplete_Click);
            piNumberPad.SetField("Delivery Docket Number:", txtDrvDocketNum, "integer");
            txtDrvDocketNum.TextChanged += new System.EventHandler(txtDrvDocketNum_TextChanged);
            // Only in bulk configuration does moving or refreshing a stop-list row refresh this
            // screen.
            if (AppConfig.Bulk)
            {
                AppVars.BStopsList.RowChanged += new JobList.RowChangedDelegate(BStopsList_RowChanged);
                AppVars.BStopsList.RowRefreshed += new JobList.RowRefreshedDelegate(BStopsList_RowRefreshed);
            }
        }

        #region "GUI Events"

        private static void txtDrvDocketNum_TextChanged(object sender, EventArgs e)
        {
            if (AppVars.CurrentStop == null) { return; }
            // Writes to the current stop and accepts changes on every keystroke, so the stops
            // table holds the docket number without a separate save step.
            AppVars.CurrentStop.DriverDocketNum = txtDrvDocketNum.Text;
            AppVars.dataStops.DataTable.AcceptChanges();
        }

        #endregion

        #region "Methods"

        public static void RefreshData()
        {
            if (_tbJobNoteCode != null)
            {
                // When InvokeRequired reports a cross-thread call, the method reposts itself with
                // BeginInvoke and returns, so the update runs later on the control's thread.
                if (_tbJobNoteCode.InvokeRequired)
                {
                    _tbJobNoteCode.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshData));
                    return;
                }
                else
                {
                    dStopsRow stop = AppVars.CurrentStop;
                    if (stop != null)
                    {
                        _tbJobNoteCode.Text = stop.BJobNoteCode;
                        _tbJobNoteText.Text = stop.BJobNoteText;
                        // Bin Off depends only on the count of bins on board, not on the stop, so
                        // both branches set it the same way.
                        bnBinOFF.Enabled = (AppVars.dataBins.BOBCounter > 0);

                        #region "Set stop requests"

                        int ii = 0; int io = 0;
                        bool ibB1 = false; bool ibB2 = false; bool ibC = false; bool ibD = false; bool ibE = false;
                        // BulkJobStatus fills two counts and five flags by reference; only ii, io,
                        // ibB1, ibB2, ibC and ibD are used below.
                        stop.BulkJobStatus(ref ii, ref io, ref ibB1, ref ibB2, ref ibC, ref ibD, ref ibE);

                        // A count above zero marks the action as requested; for example, ii of 2
                        // sets ReqBinOn and io of 0 clears ReqBinOff.
                        ReqBinOn = ii > 0;
                        ReqBinOff = io > 0; 
                        ReqTipStop = ibC;
                        ReqSignature = stop.SignatureReq;
                        ReqPayment = stop.PaymentReq;

                        #endregion

                        #region "Set stop to dos"

                        TodoBinOn = ReqBinOn & ibB1;
                        TodoBinOff = ReqBinOff & ibB2;
                        TodoTipStop = ReqTipStop & ibD;
                        TodoSignature = ReqSignature && (!stop.IsSigned);
                        // Payment stays outstanding while PayMethod is an empty string.
                        TodoPayment = ReqPayment && (stop.PayMethod == "");

                        #endregion
                        lblNextStop.Text = stop.NextBStopHeader();
                    }
                    else
                    {
                        _tbJobNoteCode.Text = "";
                        _tbJobNoteText.Text = "";
                        bnBinOFF.Enabled = (AppVars.dataBins.BOBCounter > 0);

                        #region "Set stop requests and to dos"

                        ReqBinOn = false;
                        ReqBinOff = false;
                        ReqTipStop = false;
                        ReqSignature = false;
                        ReqPayment = false;

                        TodoBinOn = false;
                        TodoBinOff = false;
                        TodoTipStop = false;
                        TodoSignature = false;
                        TodoPayment = false;

                        #endregion
                    }

                    if (OnRefreshData != null) { OnRefreshData(); }
                }
            }
        }

        #endregion

        #region "GUI Events"

        private static void bnBinON_Click(object sender, EventArgs e)
        {
            // OnJob is set before InitData so the bin-on screen prefills the header and bin type
            // from the current stop.
            uiBinOn.OnJob = true;
            uiBinOn.InitData();
            uiMain.DisplayForm("binon");
        }
        private static void bnBack_Click(object sender, EventArgs e)
        {
            if (Close != null) { Close(); }
        }

        private static void bnTipStop_Click(object sender, EventArgs e)
        {
            // Each target screen is refreshed before it is displayed, so it opens on the current
            // stop's data.
            uiTip.RefreshData();
            uiMain.DisplayForm("tip");
        }

        private static void bnNext_Click(object sender, EventArgs e)
        {
            // This does not call RefreshData; the screen updates through the BStopsList events
            // wired in Initialise.
            AppVars.BStopsList.NextRow();
        }

        private static void bnPrev_Click(object sender, System.EventArgs e)
        {
            AppVars.BStopsList.PreviousRow();
        }

        static void bnBinOFF_Click(object sender, System.EventArgs e)
        {
            uiBinOff.InitData();
            uiMain.DisplayForm("binoff");
        }

        private static void bnSign_Click(object sender, System.EventArgs e)
        {
            uiSign.RefreshData();
            uiMain.DisplayForm("sign");
        }

        private static void bnPay_Click(object sender, System.EventArgs e)
        {
            uiPayment.RefreshData();
            uiMain.DisplayForm("payment");
        }

        private static void bnJobNote_Click(object sender, System.EventArgs e)
        {
            // Only a confirmed prompt changes the stop; the note is then checked, accepted into
            // the table and the stop list is rebuilt, in that order.
            if (piList.Prompt("Select job note:", _tbJobNoteCode, _tbJobNoteText, RMSLib.AppData.dStaticList.DataSet.Tables["jobnotes"], "reason_code", "reason_description", true, true))
            {
                AppVars.CurrentStop.BJobNoteCode = _tbJobNoteCode.Text;
                AppVars.CurrentStop.BJobNoteText = _tbJobNoteText.Text;

                AppVars.CurrentStop.BJobCheck();
                AppVars.dataStops.DataTable.AcceptChanges();
                AppVars.RefreshStops();
            }
        }

        private static void bnComplete_Click(object sender, EventArgs e)
        {
            // Stops with these service types cannot be completed until a tipping record exists for
            // their job number.
            string[] tipStops = new string[] { "ER", "EXC", "EXCC", "REM", "REMC" };

            if (Array.Exists(tipStops, stop => stop == AppVars.CurrentStop.ServiceType))
            {
                // For example, an "EXC" stop with no row in dataTip for its JobNumber shows the
                // message and stops here.
                if (General.DataTableSearch(AppVars.dataTip.DataTable, dTip.Fields.JobNumber.ToString(), AppVars.CurrentStop.JobNumber) == null)
                {
                    piMessage.Show("Job with \"" + AppVars.CurrentStop.ServiceType + "\" service type must have a tipping record.", "TIPPING RECORD REQUIRED");
                    return;
                }
            }

            // Prompt returns the label of the pressed button, which picks one of the three
            // branches below.
            string lsDialog = piMessage.Prompt("Confirm following job has been completed!\n\n" + AppVars.CurrentStop.BHeader(), "CONFIRM JOB COMPLETE", "CONFIRM", "CLEAR", "CANCEL");
            if (lsDialog == "CONFIRM")
            {
                AppVars.CurrentStop.BulkJobComplete();
                AppVars.dataStops.DataTable.AcceptChanges();
                AppVars.RefreshStops();
            }
            if (lsDialog == "CLEAR")
            {
                AppVars.CurrentStop.BulkJobFailedOrCompletedClear();
                AppVars.dataStops.DataTable.AcceptChanges();
                AppVars.RefreshStops();
            }
            // CANCEL leaves the stop unchanged.
            if (lsDialog == "CANCEL") { }

        }

        private static void bnJobFail_Click(object sender, EventArgs e)
        {
            if (piList.Prompt("Select failure code:", _tbJobFailCode, _tbJobFailText, RMSLib.AppData.dStaticList.DataSet.Tables["failure"], "reason_code", "reason_description", true, true))
            {
                AppVars.CurrentStop.FailureCode = _tbJobFailCode.Text;
                AppVars.CurrentStop.FailureText = _tbJobFailText.Text;

                // If the picker returns both code and text empty, the failed or completed state is
                // cleared instead of recording a failure.
                if (_tbJobFailCode.Text == "" && _tbJobFailText.Text == "")
                {
                    AppVars.CurrentStop.BulkJobFailedOrCompletedClear();
                    AppVars.dataStops.DataTable.AcceptChanges();
                    AppVars.RefreshStops();
                    return;
                }

                // The failure code and text are stored on the stop before BJobCheck(true) runs.
                AppVars.CurrentStop.BJobCheck(true);
                AppVars.dataStops.DataTable.AcceptChanges();
                AppVars.RefreshStops();
            }
        }

        /// <summary>
        /// Both stop-list events simply re-run RefreshData for the newly current stop.
        /// </summary>
        private static void BStopsList_RowChanged()
        {
            RefreshData();
        }

        private static void BStopsList_RowRefreshed()
        {
            RefreshData();
        }

        #endregion
    }
}
