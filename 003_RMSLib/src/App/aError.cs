/*
 * Shows an error to the driver in the alert style of the message box and logs it.
 */
using GenLib.ElvoRix;
using GenLib.Utils;

namespace RMSLib.App
{
    public class aError
    {
        public static void Show(string psMessage, string psTitle)
        {
            Log.Add(psTitle + ": " + psMessage, "aError");
            piMessage.AlertStyle();
            piMessage.Show(psMessage, psTitle);
            piMessage.NormalStyle();
        }
    }
}
