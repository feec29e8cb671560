/*
 * Validates the payment method and amount, then writes method, amount and reference onto the
 * current stop; nothing is queued here.
 */
using System.Windows.Forms;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqPayment
    {
        public static bool Save(string psMethod, string psAmount, string psRef, ref string psError)
        {
            if (psMethod == "")
            {
                psError = "please select a payment method";
                return false;
            }

            if (!General.IsDecimal(psAmount))
            {
                psError = "Please enter a valid amount";
                return false;
            }
            AppVars.BStopsList.CurrentStop.PayAmount = psAmount;
            AppVars.BStopsList.CurrentStop.PayMethod = psMethod;
            AppVars.BStopsList.CurrentStop.PayRef = psRef;
            // AcceptChanges commits every pending change in the stops table, not only this
            // payment.
            AppVars.dataStops.DataTable.AcceptChanges();

            return true;
        }
    }
}
