/*
 * Queues a "logoff" request with the odometer, an auto flag, a not-empty flag and the UTC time,
 * then flushes the queue and decides the session's fate by what is left unsent. It always returns
 * true and always marks the session inactive.
 */
using System;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.App;
using RMSLib.AppData;
using System.Collections;
using RMSLib.AppResponses;

namespace RMSLib.AppRequests
{
    public class rqLogoff
    {
        public static bool Process(string psOdom, bool pbAutoLogoff, ref string psError)
        {
            Hashtable ht = new Hashtable();

            if (pbAutoLogoff)
            {
                ht["Auto"] = "T";
            }

            float runningTipM3 = 0;
            runningTipM3 = AppVars.RunningTipM3();

            ht["Odom"] = psOdom;
            // NotEmp is "T" whenever the running tip volume is above zero.
            ht["NotEmp"] = runningTipM3 > 0 ? "T" : "F";
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);

            tQueue.AddRequest("logoff", ht);
            CrashReporter.TrackEvent(String.Format("Log off. Auto: {0}", pbAutoLogoff));

            App.aSession.StoreVersion();
            App.aSession.SetQueue(true);

            //clock sync is done here
            tQueue.SendQueue(true);
            // With session-keyed requests still unsent, the session is saved but cannot be
            // resumed; otherwise it is cleared.
            if (tQueue.RequestCountWithSessionKey > 0) //didnt send all 
            {
                App.aSession.CanResume = false;
                App.aSession.SaveSession();
            }
            else
            {
                App.aSession.Clear(true);
            }

            App.aSession.HasActiveSession = false;

            return true;
        }
    }
}
