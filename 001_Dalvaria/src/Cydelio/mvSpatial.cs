/*
 * Wraps a native spatial handle. The constructor allocates it, queries start work on the native
 * side, readiness is polled or awaited, and GetHitTestResult parses the text the native side
 * leaves. Dispose and the finalizer free the handle only once, guarded by m_bDisposed.
 */
using System;

namespace Cydelio
{
    public class mvSpatial : mvBase
    {
        public mvSpatial()
            : base()
        {
            m_nID = MAPDLL_AllocateSpatial(-1);
        }

        ~mvSpatial()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeSpatial(m_nID);
            }
        }

        // For remote Spatial objects:
        public void SetPreferRemote(bool bPreferRemote)
        {
            MAPDLL_SetSpatialPreferRemote(m_nID, bPreferRemote ? 1 : 0);
        }

        // For local and remote Spatial objects:

        public override int GetReadyStatus()
        {
            return MAPDLL_IsSpatialReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_SpatialWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_SpatialHasNewData(m_nID) == 1;
        }

        // Find the nearest entity in one or more local data sources:
        public unsafe void HitTest(
            mvLatLongPos oPt,
            double nMaxDistMetres,
            int[] nDataSourceIDs,
            bool bClosestOnly,
            bool bOverallClosestOnly,
            bool bGetLatLongPts)
        {
            // oPt is a by-value copy, so the native call gets pointers to this method's copy of
            // the coordinates and the caller's value is not touched.
            MAPDLL_HitTest(
                m_nID,
                &oPt.nLong,
                &oPt.nLat,
                &nMaxDistMetres,
                nDataSourceIDs,
                nDataSourceIDs.Length,
                bClosestOnly ? 1 : 0,
                bOverallClosestOnly ? 1 : 0,
                bGetLatLongPts ? 1 : 0);
            // Get results with GetHitTestResult()
        }

        // Used to add hit test results as entities in a manual data source:
        public void AddHitTestToManualDS(int nManualDataSourceID)
        {
            MAPDLL_AddHitTestToManualDS(m_nID, nManualDataSourceID);
        }

        // Returns the hit test results as an array of mvHitTest structures:
        public unsafe mvHitTest[] GetHitTestResult()
        {
            // Each result line holds six pipe-separated fields: data source ID, label, distance in
            // metres, shape ID, longitude, latitude.
            string[] sLines = BytesToString(MAPDLL_GetSpatialResult(m_nID)).
                Split('\n');
            // The segment after the final newline is dropped: "a\nb\n" splits into three parts and
            // gives two hits, and an empty result gives none.
            mvHitTest[] hits = new mvHitTest[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < hits.Length; i++)
            {
                string[] s = sLines[i].Split('|');
                hits[i].nDataSourceID = Convert.ToInt32(s[0]);
                hits[i].sLabel = s[1];
                hits[i].nDistanceMetres = Convert.ToDouble(s[2]);
                hits[i].sShapeID = s[3];
                hits[i].oIntersectPt.nLong = Convert.ToDouble(s[4]);
                hits[i].oIntersectPt.nLat = Convert.ToDouble(s[5]);
            }
            return hits;
        }
    }
}
