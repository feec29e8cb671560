/*
 * The payment screen's controller. The host assigns the text boxes; RefreshData fills them with
 * the payment stored on the current bulk job (method, amount, reference), or empties them when
 * there is no current job.
 */
using System.Windows.Forms;
using RMSLib.AppData;

namespace RMSLib.AppUI
{
    public class uiPayment
    {
        public static TextBox tbMethod = null;
        public static TextBox tbAmount = null;
        public static TextBox tbReference = null;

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
