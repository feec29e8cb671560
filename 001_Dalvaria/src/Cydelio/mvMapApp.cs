/*
 * Wraps an engine application handle: its settings (SetIniValue), licence key, local start-up and
 * shut-down, the objects allocated on it (maps, address files, spatial and navigate objects),
 * speech and the GPS position it tracks. Several may exist at once; each has its own handle.
 */
using System;
using System.Globalization;

namespace Cydelio
{
    /// <summary>
    /// Holds the handle that AllocateMap, AllocateGNAF and AllocateNavigate hand to the objects
    /// they create. The readiness overrides return fixed values, so no engine call is made for
    /// them.
    /// </summary>
    public class mvMapApp : mvBase
    {
        public mvMapApp()
            : base()
        {
            m_nID = MAPDLL_AllocateMapApp();
        }

        /// <summary>
        /// The finaliser reuses Dispose; its m_bDisposed guard means an explicit Dispose followed
        /// by finalisation frees the handle only once.
        /// </summary>
        ~mvMapApp()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeMapApp(m_nID);
            }
        }

        // The application itself is never busy.
        public override int GetReadyStatus()
        {
            return 1;
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return true;
        }

        public override bool ForceStatusEvent()
        {
            // Because this returns false, PollStatus never raises ReadyStatus for the application,
            // although any handler still keeps it on the polled list.
            return false;
        }

        public int GetVersion()
        {
            return MAPDLL_GetVersion(m_nID);
        }

        public void SetIniValue(string sSection, string sKey, string sValue)
        {
            MAPDLL_SetIniValue(m_nID, ToCharStar(sSection), ToCharStar(sKey), ToCharStar(sValue));
        }

        public void SetKey(string sUser, string sKey, int n)
        {
            MAPDLL_SetKey(m_nID, ToCharStar(sUser), ToCharStar(sKey), n);
        }

        public void InitLocal()
        {
            MAPDLL_InitLocal(m_nID);
        }

        public void UnInitLocal()
        {
            MAPDLL_UnInitLocal(m_nID);
        }

        public void Shutdown()
        {
            MAPDLL_Shutdown(m_nID);
        }

        public mvConnectStatus IsConnectedLocal()
        {
            // The engine's int is cast with no range check, so an unknown code becomes an
            // undefined mvConnectStatus value rather than an error.
            return (mvConnectStatus)MAPDLL_IsConnectedLocal(m_nID);
        }

        public mvMap AllocateMap()
        {
            // The new map is allocated on this application's handle, and the caller owns it and
            // its Dispose.
            return new mvMap(m_nID);
        }

        public mvGNAF AllocateGNAF()
        {
            return new mvGNAF(m_nID);
        }

        public mvSpatial AllocateSpatial()
        {
            return new mvSpatial();
        }

        public mvNavigate AllocateNavigate()
        {
            return new mvNavigate(m_nID);
        }

        // The licensed area as "<left long>|<top lat>|<right long>|<bottom lat>".
        public unsafe mvLatLongRect GetLicenseLatLongRect()
        {
            return ParseRect(BytesToString(MAPDLL_GetLicenseLatLongRect(m_nID)));
        }

        public void Speak(string sText)
        {
            MAPDLL_Speak(m_nID, ToCharStar(sText));
        }

        public bool IsSpeaking()
        {
            return MAPDLL_IsSpeaking(m_nID) == 1;
        }

        public unsafe void SetGPSPos(mvGPSPos oPos)
        {
            // The field addresses belong to the local copy oPos and are passed longitude first,
            // the reverse of mvLatLongPos's order.
            MAPDLL_SetGPSPos(m_nID, &oPos.oPt.nLong, &oPos.oPt.nLat, oPos.nSpeedKMh, oPos.nHeading, oPos.nAltitudeMetres);
        }

        internal static mvLatLongRect ParseRect(string sText)
        {
            mvLatLongRect rect = new mvLatLongRect();
            // Only the first line is read. Fewer than four fields, for example the empty text
            // BytesToString gives for a null pointer, leaves an all-zero rectangle;
            // mvNavigate.GetLatLongRect reuses this.
            string[] s = sText.Split('\n')[0].Split('|');
            if (s.Length > 3)
            {
                // The invariant culture parses "." decimals in any locale. For example,
                // "150.5|-33.2|151.0|-34.0" gives a top left of (long 150.5, lat -33.2) and a
                // bottom right of (long 151.0, lat -34.0). A non-numeric field throws
                // FormatException.
                rect.oTopLeft.nLong = Convert.ToDouble(s[0], CultureInfo.InvariantCulture);
                rect.oTopLeft.nLat = Convert.ToDouble(s[1], CultureInfo.InvariantCulture);
                rect.oBottomRight.nLong = Convert.ToDouble(s[2], CultureInfo.InvariantCulture);
                rect.oBottomRight.nLat = Convert.ToDouble(s[3], CultureInfo.InvariantCulture);
            }
            return rect;
        }
    }
}
