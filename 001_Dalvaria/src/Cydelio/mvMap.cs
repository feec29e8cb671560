/*
 * Wraps an engine map handle. The view is set with MoveCenter, SetZoomLevel and SetRotation;
 * DrawMap starts drawing a frame of the given size, ReadyStatus or WaitForReady tells when it is
 * done, and BlitMap copies the frame into a device context. LatLongToGDI gives a position's pixel
 * in the last frame.
 */
using System;

namespace Cydelio
{
    public class mvMap : mvBase
    {
        internal mvMap(int nAppID)
            : base()
        {
            m_nID = MAPDLL_AllocateMap(nAppID);
        }

        ~mvMap()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeMap(m_nID);
            }
        }

        public override int GetReadyStatus()
        {
            return MAPDLL_IsMapReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_MapWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_MapHasNewData(m_nID) == 1;
        }

        public void SetDoubleBuffer(bool bDoubleBuffer)
        {
            MAPDLL_SetDoubleBuffer(m_nID, bDoubleBuffer ? 1 : 0);
        }

        public void Set3D(bool b3D)
        {
            MAPDLL_Set3D(m_nID, b3D ? 1 : 0);
        }

        public void SetSkin(string sSkin, string sCustomSkin)
        {
            MAPDLL_SetSkin(m_nID, ToCharStar(sSkin), ToCharStar(sCustomSkin));
        }

        public unsafe void MoveCenter(mvLatLongPos oPt)
        {
            MAPDLL_MoveCenter(m_nID, &oPt.nLong, &oPt.nLat);
        }

        public unsafe void SetZoomLevel(double nZoom, mvLatLongPos oCenter)
        {
            MAPDLL_SetZoomLevel(m_nID, nZoom, &oCenter.nLong, &oCenter.nLat);
        }

        public void SetRotation(double nRadians)
        {
            MAPDLL_SetRotation(m_nID, nRadians);
        }

        // Starts drawing; the frame is ready when ReadyStatus is raised.
        public void DrawMap(int nWidth, int nHeight)
        {
            MAPDLL_DrawMap(m_nID, nWidth, nHeight);
        }

        public void BlitMap(IntPtr hdc, int nX, int nY)
        {
            MAPDLL_BlitMap(m_nID, hdc, nX, nY);
        }

        public unsafe mvScreenPos LatLongToGDI(mvLatLongPos oPt)
        {
            mvScreenPos p = new mvScreenPos();
            MAPDLL_LatLongToGDI(m_nID, &oPt.nLong, &oPt.nLat, &p.nX, &p.nY);
            return p;
        }
    }
}
