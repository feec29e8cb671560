/*
 * Wraps a native tracking handle with the same allocate, query, wait and read pattern as the other
 * wrappers. GetTrackedObjects or GetMailbox starts a query, GetReadyStatus or WaitForReady reports
 * when it is done, and GetResult or GetMailboxResult parses the text left behind. The finalizer
 * calls Dispose, and m_bDisposed ensures the handle is freed only once.
 */
using System;

namespace Cydelio
{
    public class mvTracking : mvBase
    {
        public mvTracking()
            : base()
        {
            m_nID = MAPDLL_AllocateTracking(-1);
        }

        ~mvTracking()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeTracking(m_nID);
            }
        }

        public override int GetReadyStatus()
        {
            return MAPDLL_IsTrackingReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_TrackingWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_TrackingHasNewData(m_nID) == 1;
        }

        // write the operations:

        // Query the status of currently tracked objects:
        public void GetTrackedObjects()
        {
            MAPDLL_GetTrackedObjects(m_nID);
            // Get results with GetResult()
        }

        // Query the unread mailbox messages:
        public void GetMailbox()
        {
            MAPDLL_GetMailbox(m_nID);
            // Get results with GetMailboxResult()
        }

        // Add a message to the Washbag's mailbox.
        // sText will be clipped to 140 characters.
        public void AddMailbox(
            int         nDeviceID,      // NULL_ID for all my devices
            int         nMsgType,       // ZM_TRACKING_EVENT, ZM_ROUTE_TRACK, etc...
            string      sText,          // The SMS message content
            int         nValidUntil)    // Date in future. Message expires
        {
            // The text is handed over through ToCharStar, and the expiry is passed as a plain int.
            MAPDLL_AddMailbox(m_nID, nDeviceID, nMsgType, ToCharStar(sText), nValidUntil);
        }

        public unsafe mvTrackedObject[] GetResult()
        {
            // Fields per line: ID, label, time in seconds converted by ConvertFromTime_T,
            // longitude, latitude, speed in km/h, heading, status byte.
            string[] sLines = BytesToString(MAPDLL_GetTrackingResult(m_nID)).Split('\n');
            // The part after the last newline is not parsed, so n newline-ended lines give n
            // objects.
            mvTrackedObject[] objs = new mvTrackedObject[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < objs.Length; i++)
            {
                string[] s = sLines[i].Split('|');
                objs[i].nID = Convert.ToInt32(s[0]);
                objs[i].sLabel = s[1];
                objs[i].dtDateTime = ConvertFromTime_T(Convert.ToInt32(s[2]));
                objs[i].oGPSPt.oPt.nLong = Convert.ToDouble(s[3]);
                objs[i].oGPSPt.oPt.nLat = Convert.ToDouble(s[4]);
                objs[i].oGPSPt.nSpeedKMh = Convert.ToInt32(s[5]);
                objs[i].oGPSPt.nHeading = Convert.ToInt32(s[6]);
                objs[i].nStatus = Convert.ToByte(s[7]);
            }
            return objs;
        }

        public unsafe mvMailboxMsg[] GetMailboxResult()
        {
            // Reads the same native result buffer as GetResult, so which parser fits depends on
            // the query that filled it; this layout matches a finished GetMailbox query.
            string[] sLines = BytesToString(MAPDLL_GetTrackingResult(m_nID)).Split('\n');
            mvMailboxMsg[] msgs = new mvMailboxMsg[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < msgs.Length; i++)
            {
                string[] s = sLines[i].Split('|');
                // Fields per line: message type, text, time_t value, sender ID.
                msgs[i].nMsgType = Convert.ToInt32(s[0]);
                msgs[i].sText = s[1];
                msgs[i].dtDateTime = ConvertFromTime_T(Convert.ToInt32(s[2]));
                msgs[i].nSenderID = Convert.ToInt32(s[3]);
            }
            return msgs;
        }

        // For the remote tracker, specify the local data source used for TWRT:
        public void SetDataSourceID(int nDataSourceID)
        {
            MAPDLL_SetTrackingDataSource(m_nID, nDataSourceID);
        }

    }
}
