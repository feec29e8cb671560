/*
 * Queues an "armlift" request stamped with the current UTC time and asks the GPS thread to fire
 * now; it always returns true.
 */
using System;
using System.Collections;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqArmlift
    {
        public static bool Add()
        {
            Hashtable ht = new Hashtable();

            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);

            tQueue.AddRequest("armlift", ht, "gps");
            tThreads.GPSThread.FireNow = true;
            return true;
        }
    }
}
