using System;
using System.Collections;
using GenLib.Utils;
using RMSLib.AppData;
using System.Data;
using GenLib.Threads;

namespace RMSLib.AppRequests
{
    public static class rqRfidTag
    {
        public static bool AddTag(string tagNum, int antennaNum)
        {
            string error = String.Empty;
            return AddTag(tagNum, antennaNum, DateTime.UtcNow, ref error);
        }

        //note this enables next tagnum is captured
        public static bool AddTag(string tagNum, int antennaNum, DateTime time, ref string psError)
        {
            if (String.IsNullOrEmpty(tagNum))
            {
                return false;
            }

            Hashtable ht;
            DataRow row;
            BuildData(tagNum, antennaNum, time, out ht, out row);
            return SaveAndSend(ht, row, ref psError);
        }

        private static void BuildData(string tagNum, int antennaNum, DateTime timeUtc, out Hashtable ht, out DataRow row)
        {
            ht = new Hashtable();
            row = AppVars.dataRfidTag.DataTable.NewRow();

            ht["TagNum"] = tagNum;
            row[dRfidTag.Fields.TagNum.ToString()] = tagNum;

            ht["TagAntenna"] = antennaNum;
            row[dRfidTag.Fields.TagAntenna.ToString()] = antennaNum;

            //no point of using localtime as we use UTC for the left hand side display and when syncing up with server
            //server will do the conversion on webpage

            ht["TimeUTC"] = General.ToProgressDateTime(timeUtc);
            // The row keeps the UTC time as a plain string, while the request carries the same
            // instant in Progress format.
            row[dRfidTag.Fields.TimeUtc.ToString()] = timeUtc.ToString();
        }

        private static bool SaveAndSend(Hashtable ht, DataRow row, ref string psError)
        {
            //two bits needs to be done in transaction
            try
            {
                // Only the local row is added here; the hashtable built alongside it is not queued
                // by this method.
                AppVars.dataRfidTag.DataTable.Rows.Add(row);
                // Wakes the GPS thread so the tag is picked up without waiting for the next timer
                // tick.
                tThreads.GPSThread.FireNow = true;
            }
            catch (Exception ex)
            {
                // A null error reference means the caller does not want the message text.
                if (psError != null)
                {
                    psError = ex.Message;
                }
                return false;
            }

            return true;
        }
    }
    
}
