/*
 * The regular/residential job controller. ServiceStop marks the current job serviced (residential
 * jobs count their serviced bins, regular jobs are completed) and refreshes the lists; the host's
 * Complete, Fail and Correct buttons (assigned before Initialise) service the current job, fail it
 * with a failure code picked from the "failure" code table, or reopen it within the correction
 * window.
 */
using System;
using System.Windows.Forms;
using GenLib.ElvoRix;
using RMSLib.App;
using RMSLib.AppData;

namespace RMSLib.AppUI
{
    public class uiRJobDetail
    {
        public static Control bnComplete = null;
        public static Control bnFail = null;
        public static Control bnCorrect = null;

        /// <summary>
        /// Never shown; the failure picker fills them with the code and its description.
        /// </summary>
        private static TextBox _tbFailCode = new TextBox();
        private static TextBox _tbFailText = new TextBox();

        public static void Initialise()
        {
            if (bnComplete != null) bnComplete.Click += (s, e) => ServiceStop();
            if (bnFail != null) bnFail.Click += (s, e) => FailStop();
            if (bnCorrect != null) bnCorrect.Click += (s, e) => CorrectStop();
        }

        public static void ServiceStop()
        {
            dStopsRow stop = AppVars.CurrentStop;
            if (stop == null)
                return;
            if (AppConfig.Residential)
                stop.ResStopServiced();
            else
                stop.RStopServiced();
            uiMain.RefreshAllData();
        }

        /// <summary>
        /// Fails the current job once a failure code has been picked.
        /// </summary>
        public static void FailStop()
        {
            dStopsRow stop = AppVars.CurrentStop;
            if (stop == null)
                return;
            if (!piList.Prompt("Select failure code:", _tbFailCode, _tbFailText, dStaticList.DataSet.Tables["failure"], "reason_code", "reason_description", true, true))
                return;
            stop.FailureCode = _tbFailCode.Text;
            stop.FailureText = _tbFailText.Text;
            stop.RStopFailed();
            uiMain.RefreshAllData();
        }

        /// <summary>
        /// Reopens the current job while its correction window lasts.
        /// </summary>
        public static void CorrectStop()
        {
            dStopsRow stop = AppVars.CurrentStop;
            if (stop == null)
                return;
            if (!stop.RMakeCorrection())
                aError.Show("This job can no longer be corrected.", "Correction");
            uiMain.RefreshAllData();
        }
    }
}
