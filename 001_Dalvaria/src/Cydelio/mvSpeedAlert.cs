/*
 * Wraps a native speed-alert handle. GetSpeedZone starts a lookup for a point, heading and time;
 * WaitForReady or GetReadyStatus reports completion; and GetResult turns the first result line
 * into an mvSpeedZone. SetTracking and GetTracking switch GPS tracking on the native object and
 * read it back as a 1 or 0 flag. Dispose and the finalizer free the handle only once.
 */
using System;

namespace Cydelio
{
    public class mvSpeedAlert : mvBase
    {
        public mvSpeedAlert()
            : base()
        {
            m_nID = MAPDLL_AllocateSpeedAlert(-1);
        }

        ~mvSpeedAlert()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeSpeedAlert(m_nID);
            }
        }

        // Re-directs the TRACKING queue of the wrapped and associated MapApp 
        // object to which all tracked events are added. Thus all the tracked 
        // event will be automatically sent to this object. 

        public void SetTracking(bool bTracking)
        {
            MAPDLL_SpeedAlertSetGPSTracking(m_nID, bTracking ? 1 : 0);
        }

        public bool GetTracking()
        {
            return MAPDLL_SpeedAlertGetGPSTracking(m_nID) == 1;
        }

        public override int GetReadyStatus()
        {
            return MAPDLL_IsSpeedAlertReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_SpeedAlertWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_SpeedAlertHasNewData(m_nID) == 1;
        }


        // Get the speed limit for a point and time. The result code when the 
        // event is set is:
        //
        //  <speed limit in KM/h>|<speed zone type enum>
        //
        // Eg.  50|2

        public unsafe void GetSpeedZone(
            mvLatLongPos    oPt,
            int             nHeading,
            DateTime        oDateTime)
        {
            // The DateTime becomes a time_t second count, narrowed to int for the native call.
            int nDT = (int)ConvertToTime_T(oDateTime);
            // Pointers go to this method's copy of oPt, not to the caller's value.
            MAPDLL_GetSpeedZone(m_nID, &oPt.nLong, &oPt.nLat, nHeading, nDT);
            // Get results with GetResult()
        }

        public unsafe mvSpeedZone GetResult()
        {
            string[] sLines = BytesToString(MAPDLL_GetSpeedAlertResult(m_nID)).
                Split('\n');
            mvSpeedZone oSZ = new mvSpeedZone();

            // <speed limit in KM/h>|<speed zone type enum>
            string[] s = sLines[0].Split('|');
            // With fewer than two fields, such as an empty result that splits into one empty
            // string, the default mvSpeedZone is returned unchanged.
            if (s.Length > 1)
            {
                oSZ.nSpeedLimitKMh   = Convert.ToInt32(s[0]);
                oSZ.eSpeedZoneType   = (mvSpeedZoneType) Convert.ToInt32(s[1]);
            }

            return oSZ;
        }
    }
}
