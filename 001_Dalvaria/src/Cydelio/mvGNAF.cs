/*
 * Wraps an engine address-file (GNAF) handle. ParseAddress splits free text at once; GetMatches
 * and LatLongToAddress start a search, and GetResult parses the lines the engine leaves, one
 * address per line:
 *
 *  <prefix>|<number>|<street name>|<street type>|<locality>|<state>|<rank>|<long>|<lat>
 */
using System;
using System.Globalization;

namespace Cydelio
{
    public class mvGNAF : mvBase
    {
        internal mvGNAF(int nAppID)
            : base()
        {
            m_nID = MAPDLL_AllocateGNAF(nAppID);
        }

        ~mvGNAF()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeGNAF(m_nID);
            }
        }

        public override int GetReadyStatus()
        {
            return MAPDLL_IsGNAFReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_GNAFWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_GNAFHasNewData(m_nID) == 1;
        }

        // Splits an address into its parts; fields not found stay empty.
        public unsafe mvAddressMatch ParseAddress(string sAddress)
        {
            mvAddressMatch[] res = ParseMatches(BytesToString(MAPDLL_ParseAddress(m_nID, ToCharStar(sAddress))));
            return res.Length > 0 ? res[0] : new mvAddressMatch();
        }

        // Finds the addresses nearest to a point, within nMaxDistMetres, on sStreetName when given.
        public unsafe void LatLongToAddress(mvLatLongPos oPt, string sStreetName, int nMaxDistMetres)
        {
            MAPDLL_LatLongToAddress(m_nID, &oPt.nLong, &oPt.nLat, ToCharStar(sStreetName), nMaxDistMetres);
            // Get results with GetResult()
        }

        // Finds the addresses matching the parts given with at least nMinRank; oNear orders equal
        // ranks by distance.
        public unsafe void GetMatches(
            string sNumber,
            string sStreetName,
            string sStreetType,
            string sLocality,
            string sState,
            int nMinRank,
            bool bExact,
            mvLatLongPos oNear)
        {
            MAPDLL_GetMatches(m_nID, ToCharStar(sNumber), ToCharStar(sStreetName), ToCharStar(sStreetType),
                ToCharStar(sLocality), ToCharStar(sState), nMinRank, bExact ? 1 : 0, &oNear.nLong, &oNear.nLat);
            // Get results with GetResult()
        }

        public unsafe mvAddressMatch[] GetResult()
        {
            return ParseMatches(BytesToString(MAPDLL_GetGNAFResult(m_nID)));
        }

        static mvAddressMatch[] ParseMatches(string sText)
        {
            // As in the other wrappers, the part after the last newline is not a result.
            string[] sLines = sText.Split('\n');
            mvAddressMatch[] res = new mvAddressMatch[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < res.Length; i++)
            {
                string[] s = sLines[i].Split('|');
                res[i].sPrefix = s[0];
                res[i].sNumber = s[1];
                res[i].sStreetName = s[2];
                res[i].sStreetType = s[3];
                res[i].sLocality = s[4];
                res[i].sState = s[5];
                res[i].nRank = Convert.ToInt32(s[6], CultureInfo.InvariantCulture);
                res[i].oPt.nLong = Convert.ToDouble(s[7], CultureInfo.InvariantCulture);
                res[i].oPt.nLat = Convert.ToDouble(s[8], CultureInfo.InvariantCulture);
            }
            return res;
        }
    }
}
