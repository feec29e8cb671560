/*
 * The payment screen's controller. The host assigns the text boxes and the Save/Cancel buttons
 * before Initialise; RefreshData fills the boxes with the payment stored on the current bulk job
 * (method, amount, reference), or empties them when there is no current job. Save stores the
 * payment through rqPayment and raises Close; Cancel raises Close.
 */
using System;
using System.Windows.Forms;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
    public class uiPayment
    {
        public delegate void CloseDelegate();
        public static event CloseDelegate Close;

        public static TextBox tbMethod = null;
        public static TextBox tbAmount = null;
        public static TextBox tbReference = null;
        public static Control bnSave = null;
        public static Control bnCancel = null;

        public static void Initialise()
        {
            GenLib.ElvoRix.piNumberPad.SetField("Enter the amount paid:", tbAmount, "float");
            bnSave.Click += new EventHandler(bnSave_Click);
            if (bnCancel != null)
                bnCancel.Click += (s, e) => { if (Close != null) Close(); };
        }

        private static void bnSave_Click(object sender, EventArgs e)
        {
            string sError = "";
            if (!rqPayment.Save(tbMethod.Text.Trim(), tbAmount.Text.Trim(), tbReference.Text.Trim(), ref sError))
            {
                aError.Show(sError, "Unable to save the payment");
                return;
            }
            if (Close != null)
                Close();
        }

        public static void RefreshData()
        {
            dStopsRow stop = AppVars.BStopsList.CurrentStop;
            Set(tbMethod, stop == null ? "" : stop.PayMethod);
            Set(tbAmount, stop == null ? "" : stop.PayAmount);
            Set(tbReference, stop == null ? "" : stop.PayRef);
        }

        private static void Set(TextBox ptb, string psText)
        {
            if (ptb != null)
                ptb.Text = psText;
        }
    }
}
