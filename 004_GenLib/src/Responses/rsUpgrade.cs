/*
 * Handles the server's "upgrade" reply at login. This device installs no upgrades over the queue:
 * the reply is logged, nothing is downloaded or installed, and Process returns false (not
 * upgraded) with an error text saying so.
 */
using GenLib.Threads;
using GenLib.Utils;

namespace GenLib.Responses
{
    public class rsUpgrade
    {
        public static bool Process(QResponse pqr, ref string psError, ref bool pbMayUpgradeLater)
        {
            Log.Add("Upgrade offered: " + (pqr.XmlDocument == null ? "" : pqr.XmlDocument.OuterXml), "Upgrade");
            psError = "Upgrade not installed: this device installs no upgrades.";
            pbMayUpgradeLater = false;
            return false;
        }
    }
}
