/*
 * The main screen's controller. The host assigns its main form (fMain) and colour scheme and
 * listens to the requests the screens make through it: DisplayForm asks for one of the screens
 * ("binon", "binoff", "tip", "sign", "payment"), FireLogOff for the log-off (true when automatic),
 * RefreshAllData for every job list and pick list to be refilled.
 */
using System.Windows.Forms;
using GenLib.UI;
using RMSLib.App;

namespace RMSLib.AppUI
{
    public class uiMain
    {
        public static Form fMain = null;
        public static ColorScheme ColorScheme = ColorScheme.Day;

        public delegate void DisplayFormDelegate(string psForm);
        public static event DisplayFormDelegate OnDisplayForm;
        public delegate void LogOffDelegate(bool pbAuto);
        public static event LogOffDelegate OnLogOff;
        public delegate void RefreshDelegate();
        public static event RefreshDelegate OnRefreshAllData;

        /// <summary>
        /// The screen last asked for.
        /// </summary>
        public static string CurrentForm = "";

        public static void DisplayForm(string psForm)
        {
            CurrentForm = psForm;
            DisplayFormDelegate handler = OnDisplayForm;
            if (handler != null)
                handler(psForm);
        }

        public static void FireLogOff(bool pbAuto)
        {
            LogOffDelegate handler = OnLogOff;
            if (handler != null)
                handler(pbAuto);
        }

        public static void RefreshAllData()
        {
            AppVars.RefreshStops();
            aEvents.ListsChanged();
            RefreshDelegate handler = OnRefreshAllData;
            if (handler != null)
                handler();
        }
    }
}
