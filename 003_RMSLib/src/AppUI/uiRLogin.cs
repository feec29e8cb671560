/*
 * The login screen's controller. The host assigns the text boxes (the odometer box is optional)
 * and listens to OnLoginSuccess, which FireLoginSuccess raises once a login went through.
 */
using System.Windows.Forms;

namespace RMSLib.AppUI
{
    public class uiRLogin
    {
        public static TextBox tbDriverId = null;
        public static TextBox tbOdometer = null;
        public static TextBox tbPinNumber = null;
        public static TextBox tbTruckNo = null;
        public static TextBox tbRunDate = null;

        public delegate void LoginSuccessDelegate();
        public static event LoginSuccessDelegate OnLoginSuccess;

        public static void FireLoginSuccess()
        {
            LoginSuccessDelegate handler = OnLoginSuccess;
            if (handler != null)
                handler();
        }
    }
}
