/*
 * Creates notes for the server. Device status, engine hours and job notes are each built as a
 * request table plus a matching notes row, then stored and queued as a "note" request. Storing and
 * sending happen only during an active session; otherwise the note is logged and dropped. Device
 * status and hourmeter notes whose settings are off are logged and reported as success without
 * sending.
 */
using System;
using System.Collections;
using System.Data;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;
using RMSLib.App;

namespace RMSLib.AppRequests
{
    public static class rqNote
    {
        public static bool AddDeviceStatusNote(string msg)
        {
            string error = String.Empty;
            return AddDeviceStatusNote(msg, ref error);
        }

        /// <summary>
        /// The request gets UTC time in Progress form while the row gets device local time as text.
        /// </summary>
        private static void BuildData(dNote.Link link, string msg, out Hashtable ht, out DataRow row)
        {
            ht = new Hashtable();
            row = AppVars.dataNotes.DataTable.NewRow();

            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);
            row[dNote.Fields.Time.ToString()] = DateTime.Now.ToString();

            ht["Link"] = link.ToString();
            row[dNote.Fields.Link.ToString()] = link.ToString();

            ht["MsgText"] = msg;
            row[dNote.Fields.MsgText.ToString()] = msg;
        }

        private static bool SaveAndSend(Hashtable ht, DataRow row, ref string psError)
        {
            if (!App.aSession.HasActiveSession)
            {
                Log.Add(String.Format("Hasn't logged in, ignored this message: {0}", ht["MsgText"]), "rqNote");
                return false;
            }

            //two bits needs to be done in transaction
            try
            {
                AppVars.dataNotes.DataTable.Rows.Add(row);
                tQueue.AddRequest("note", ht, "gps");
                tThreads.GPSThread.FireNow = true;
            }
            catch (Exception ex)
            {
                // Error text is written only when the caller did not pass null.
                if (psError != null)
                {
                    psError = ex.Message;
                }
                return false;
            }

            return true;
        }

        public static bool AddDeviceStatusNote(string msg, ref string psError)
        {
            // An empty or null message is rejected before it is even logged.
            if (String.IsNullOrEmpty(msg))
            {
                return false;
            }

            Log.Add(msg, "DeviceStatusNote");

            if (GenLib.Config.Vars.DeviceStatusNoteEnabled)
            {
                Hashtable ht;
                DataRow row;
                BuildData(dNote.Link.DeviceStatus, msg, out ht, out row);
                return SaveAndSend(ht, row, ref psError);
            }
            else
            {
                Log.Add("DeviceStatusNote is set to false. The 'note' message won't be sent to server.", "DeviceStatusNote");
                return true;
            }
        }

        public static bool AddHourmeterNote(float hourmeter, ref string psError)
        {
            Log.Add(String.Format("enginehours={0:0.00}", hourmeter), "HourmeterNote");

            if (GenLib.Config.Vars.DeviceStatusNoteEnabled && GenLib.Config.Vars.HourmeterEnabled)
            {
                Hashtable ht;
                DataRow row;
                // The message is the hours with two decimals, e.g. 1234.5 becomes "1234.50", and
                // SubType marks it as engine hours. Both the status note and hourmeter settings
                // must be on.
                BuildData(dNote.Link.DeviceStatus, hourmeter.ToString("0.00"), out ht, out row);

                ht["SubType"] = "enginehours";
                row[dNote.Fields.SubType.ToString()] = "enginehours";

                return SaveAndSend(ht, row, ref psError);
            }
            else
            {
                Log.Add("DeviceStatusNote or HourmeterEnabled is set to false. The 'note' message won't be sent to server.", "HourmeterNote");
                return true;
            }
        }

		public static bool AddJobNote(string jobNum, string msg, ref string psError)
		{
			// Job notes need both a job number and text, and are not gated by the device status
			// setting.
			if(String.IsNullOrEmpty(jobNum) || String.IsNullOrEmpty(msg))
			{
				return false;
			}

			Log.Add(String.Format("jobNum:{0}, error:{1}", jobNum, msg), "JobNote");
			Hashtable ht;
			DataRow row;
			BuildData(dNote.Link.Job, msg, out ht, out row);			

            ht["JobNo"] = jobNum;
            row[dNote.Fields.JobNo.ToString()] = jobNum;

			return SaveAndSend(ht, row, ref psError);
		}
    }
}
