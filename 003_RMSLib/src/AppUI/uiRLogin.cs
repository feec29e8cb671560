/*
 * The login screen's controller. The host assigns the text boxes (the odometer box is optional) and
 * the login button before Initialise. Login sends the driver, PIN, truck, odometer and run date
 * with the maintenance check through rqLogin (bulk terminals have no run date); the run date box holds a date or a whole
 * number of days from today. FireLoginSuccess raises OnLoginSuccess once a login went through.
 */
using System;
using System.Windows.Forms;
using RMSLib.App;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
    public class uiRLogin
    {
        public static TextBox tbDriverId = null;
        public static TextBox tbOdometer = null;
        public static TextBox tbPinNumber = null;
        public static TextBox tbTruckNo = null;
        public static TextBox tbRunDate = null;
        public static Control bnLogin = null;
        /// <summary>
        /// The driver confirms the truck's maintenance check here; rqLogin refuses a login without it.
        /// </summary>
        public static CheckBox cbMaintenance = null;

        public delegate void LoginSuccessDelegate();
        public static event LoginSuccessDelegate OnLoginSuccess;

        public static void Initialise()
        {
            GenLib.ElvoRix.piNumberPad.SetField("Enter the PIN:", tbPinNumber, "integer");
            if (tbOdometer != null)
                GenLib.ElvoRix.piNumberPad.SetField("Enter the odometer reading:", tbOdometer, "integer");
            bnLogin.Click += new EventHandler(bnLogin_Click);
        }

        private static void bnLogin_Click(object sender, EventArgs e)
        {
            string sError = "";
            if (!Login(ref sError) && sError != "__NONE")
                aError.Show(sError, "Unable to login");
        }

        /// <summary>
        /// Logs in with the boxes' values; on success the session is active and OnLoginSuccess
        /// has been raised.
        /// </summary>
        public static bool Login(ref string psError)
        {
            string sOdometer = tbOdometer != null ? tbOdometer.Text.Trim() : "";
            bool bUpgraded = false;
            bool bOk;
            Cursor.Current = Cursors.WaitCursor;
            if (AppConfig.Bulk)
                bOk = rqLogin.BProcess(tbDriverId.Text.Trim(), tbTruckNo.Text.Trim(), sOdometer, tbPinNumber.Text.Trim(), cbMaintenance.Checked, ref bUpgraded, ref psError);
            else
            {
                DateTime dRunDate = DateTime.MinValue;
                int iRunDateInc = 0;
                string sRunDate = tbRunDate.Text.Trim();
                if (sRunDate != "" && !int.TryParse(sRunDate, out iRunDateInc) && !DateTime.TryParse(sRunDate, out dRunDate))
                {
                    Cursor.Current = Cursors.Default;
                    psError = "The run date is neither a date nor a number of days.";
                    return false;
                }
                bOk = rqLogin.RProcess(tbDriverId.Text.Trim(), tbTruckNo.Text.Trim(), sOdometer, tbPinNumber.Text.Trim(), dRunDate, iRunDateInc, cbMaintenance.Checked, ref bUpgraded, ref psError);
            }
            Cursor.Current = Cursors.Default;
            if (!bOk)
                return false;
            tbPinNumber.Text = "";
            FireLoginSuccess();
            return true;
        }

        public static void FireLoginSuccess()
        {
            LoginSuccessDelegate handler = OnLoginSuccess;
            if (handler != null)
                handler();
        }
    }
}
