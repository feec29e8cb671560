/*
 * Holds the messages received by the truck, one per unique DateTime. GetLog formats them with the
 * last row first, and GetLatestMessages returns only the rows added since its previous call.
 */
using System.Collections.Generic;
using System.Data;
using GenLib.Utils;

namespace RMSLib.AppData
{
    public class dMsgTruck : _base
    {
        #region "Tables In"

        public enum Fields
        {
            DateTime,
            MsgText,
        }

        #endregion

        public dMsgTruck()
        {
            TableIn = "msgtruck";
            TableLocal = "msgtruck";
            DataTable.Columns[dMsgTruck.Fields.DateTime.ToString()].Unique = true;
        }

        public override string FieldName(int piNum)
        {
            return ((dMsgTruck.Fields)piNum).ToString();
        }

        public string GetLog()
        {
            string lsMsgs = "";
            foreach (DataRow dr in DataTable.Rows)
            {
                lsMsgs = dr[dMsgTruck.Fields.DateTime.ToString()].ToString() + "\r\n - " + dr[dMsgTruck.Fields.MsgText.ToString()].ToString() + (lsMsgs != "" ? "\r\n\r\n" : "") + lsMsgs;
            }
            if (lsMsgs == "")
            {
                lsMsgs = "No messages received";
            }
            return lsMsgs;
        }

        /// <summary>
        /// Number of rows already returned by GetLatestMessages; it starts at 0, so the first call
        /// returns every message.
        /// </summary>
        int m_lastMessageCount;
        public List<string> GetLatestMessages()
        {
            List<string> msgs = new List<string>();

            // If the table has no more rows than last time, nothing is returned and the stored
            // count stays as it is, even when rows were removed.
            if (DataTable.Rows.Count <= m_lastMessageCount)
            {
                return msgs;
            }

            // New messages are taken to be at the end of the table: with 3 rows already seen and 5
            // now, rows 3 and 4 are returned.
            for (int i = m_lastMessageCount; i < DataTable.Rows.Count; i++)
            {
                DataRow dr = DataTable.Rows[i];
                string lsMsg = dr[dMsgTruck.Fields.MsgText.ToString()].ToString();
                msgs.Add(lsMsg);
            }
            m_lastMessageCount = DataTable.Rows.Count;

            return msgs;
        }
    }
}
