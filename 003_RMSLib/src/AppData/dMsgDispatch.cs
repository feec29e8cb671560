/*
 * Holds the messages sent from the truck to dispatch, one row per unique DateTime, and turns them
 * into a readable log. Coded messages take their wording from the driver_message code list, and
 * free-text ones use their own text.
 */
using System.Data;
using GenLib.Utils;
using RMSLib.App;

namespace RMSLib.AppData
{
    public class dMsgDispatch : _base
    {
        #region "Tables Out"
        public struct FieldOut
        {
            public const string MsgCode = "Code";
            public const string MsgText = "Txt";
            public const string JobNo = "JobNo";
            public const string Time = "Time";
        }
        #endregion

        #region "Tables In"
        public enum Fields
        {
            DateTime,
            MsgCode,
            MsgText,
            JobNo,
        }
        #endregion


        public dMsgDispatch()
        {
            TableIn = "msgdispatch";
            TableLocal = "msgdispatch";
            DataTable.Columns[dMsgDispatch.Fields.DateTime.ToString()].Unique = true;
        }

        public override string FieldName(int piNum)
        {
            return ((dMsgDispatch.Fields)piNum).ToString();
        }

        public string GetLog()
        {
            string lsMsgs = "";

            foreach (DataRow dr in DataTable.Rows)
            {
                string lsTextToUse = "";
                if (dr[dMsgDispatch.Fields.MsgCode.ToString()].ToString() != "")
                {
                    // The code is matched against reason_code in the static list; if no row
                    // matches, the entry is shown with empty text.
                    DataRow drDesc = GenLib.Utils.General.DataTableSearch(dStaticList.DataSet.Tables["driver_message"], "reason_code", dr[dMsgDispatch.Fields.MsgCode.ToString()].ToString());
                    if (drDesc != null)
                    {
                        lsTextToUse = drDesc["reason_description"].ToString();
                    }
                }
                else
                {
                    lsTextToUse = dr[dMsgDispatch.Fields.MsgText.ToString()].ToString();
                }
                // Each row is put in front of the text built so far, so the log lists the last
                // table row first: rows A then B give B's time and text, a blank line, then A's
                // time and text.
                lsMsgs = dr[dMsgDispatch.Fields.DateTime.ToString()].ToString() + "\r\n - " + lsTextToUse + (lsMsgs != "" ? "\r\n\r\n" : "") + lsMsgs;
            }

            // An empty table gives a fixed notice rather than an empty string.
            if (lsMsgs == "")
            {
                lsMsgs = "No messages sent";
            }
            return lsMsgs;
        }
    }
}
