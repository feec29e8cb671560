/*
 * Sends a driver message to dispatch, either as a predefined code or as free text under the
 * "__CUSTOM" code. The message is stored locally and queued as "msgdisp", then the GPS thread is
 * woken.
 */
using System;
using System.Collections;
using System.Data;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
    public class rqMsgDispatch
    {
        public static bool Add(string psCode, string psText, ref string psError)
        {
            // Only one of code and text survives: "__CUSTOM" keeps the text and blanks the code,
            // while any other code blanks the text. An empty code with no custom text therefore
            // fails the next check.
            if (psCode == "__CUSTOM")
            {
                psCode = "";
            }
            else
            {
                psText = "";
            }
            if (psCode == "" & psText == "")
            {
                psError = "Please select or enter a message";
                return false;
            }

            Hashtable ht = new Hashtable();

            DataRow row = AppVars.dataMsgDispatch.DataTable.NewRow();
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);
            // The row keeps device local time while the request sends UTC.
            row[dMsgDispatch.Fields.DateTime.ToString()] = DateTime.Now.ToString();
            ht["Code"] = psCode;
            row[dMsgDispatch.Fields.MsgCode.ToString()] = psCode;
            ht["Txt"] = psText;
            row[dMsgDispatch.Fields.MsgText.ToString()] = psText;
            // The job number is "0" when there is no current stop.
            ht["JobNo"] = AppVars.CurrentStop != null ? AppVars.CurrentStop.JobNumber : "0";
            row[dMsgDispatch.Fields.JobNo.ToString()] = ht["JobNo"];

            AppVars.dataMsgDispatch.DataTable.Rows.Add(row);

            tQueue.AddRequest("msgdisp", ht, "gps");
            CrashReporter.TrackEvent("Driver sent message");

            tThreads.GPSThread.FireNow = true;
            return true;
        }
    }
}
