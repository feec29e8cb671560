/*
 * Queues an "error" request with a queue sequence id, item id, error number and UTC time; it
 * passes no "gps" argument and does not wake the GPS thread.
 */
using System;
using System.Collections;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqError
    {
        public static bool Add(string psQueueSeqId, string psItemId, string psErrorNo)
        {
            Hashtable ht = new Hashtable();

            ht["QID"] = psQueueSeqId;
            ht["ItemId"] = psItemId;
            ht["Err"] = psErrorNo;
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);

            tQueue.AddRequest("error", ht);
            return true;
        }
    }
}
