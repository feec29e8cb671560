/*
 * The mapping engine's entry points, as the wrappers call them. The native engine can't be had
 * here, so each entry point forwards to its stand-in in stubs/CydelioEngine (CydelioEngine.MapDll),
 * which has the same signatures: handles are ints, positions go by pointer, strings go as
 * NUL-terminated bytes (ToCharStar), and results come back as NUL-terminated "|" text.
 */
using System;
using E = CydelioEngine.MapDll;

namespace Cydelio
{
    public abstract partial class mvBase
    {
        // Map application
        protected static int MAPDLL_AllocateMapApp() { return E.AllocateMapApp(); }
        /// <summary>
        /// mvMapApp.Dispose calls this at most once per handle, because its m_bDisposed flag is set
        /// before the call.
        /// </summary>
        protected static void MAPDLL_FreeMapApp(int id) { E.FreeMapApp(id); }
        protected static int MAPDLL_GetVersion(int id) { return E.GetVersion(id); }
        /// <summary>
        /// Every byte[] argument in this class is passed as ToCharStar builds it: the UTF-8 text
        /// followed by one zero byte that ends the string.
        /// </summary>
        protected static void MAPDLL_SetIniValue(int id, byte[] section, byte[] key, byte[] value) { E.SetIniValue(id, section, key, value); }
        protected static void MAPDLL_SetKey(int id, byte[] user, byte[] key, int n) { E.SetKey(id, user, key, n); }
        protected static void MAPDLL_InitLocal(int id) { E.InitLocal(id); }
        protected static void MAPDLL_UnInitLocal(int id) { E.UnInitLocal(id); }
        protected static void MAPDLL_Shutdown(int id) { E.Shutdown(id); }
        protected static int MAPDLL_IsConnectedLocal(int id) { return E.IsConnectedLocal(id); }
        /// <summary>
        /// The returned pointer is read straight away through BytesToString, which scans to the
        /// first zero byte, decodes UTF-8 and gives an empty string for a null pointer; ParseRect
        /// then reads the text.
        /// </summary>
        protected static unsafe byte* MAPDLL_GetLicenseLatLongRect(int id) { return E.GetLicenseLatLongRect(id); }
        protected static void MAPDLL_Speak(int id, byte[] text) { E.Speak(id, text); }
        protected static int MAPDLL_IsSpeaking(int id) { return E.IsSpeaking(id); }
        /// <summary>
        /// Throughout this class the longitude pointer comes before the latitude pointer, the
        /// reverse of mvLatLongPos's field order, so wrappers pass &amp;pos.nLong and &amp;pos.nLat
        /// separately rather than the struct's address.
        /// </summary>
        protected static unsafe void MAPDLL_SetGPSPos(int id, double* lon, double* lat, int kmh, int heading, int altitude) { E.SetGPSPos(id, lon, lat, kmh, heading, altitude); }

        // Map
        protected static int MAPDLL_AllocateMap(int appId) { return E.AllocateMap(appId); }
        /// <summary>
        /// The Free, ready, wait and new-data calls of maps, address files, navigate, spatial,
        /// speed alert and tracking objects all forward to the same E.Free, E.IsReady,
        /// E.WaitForReady and E.HasNewData; only the handle tells the kinds apart.
        /// </summary>
        protected static void MAPDLL_FreeMap(int id) { E.Free(id); }
        /// <summary>
        /// mvBase.IsReady counts only a status of exactly 1 as ready.
        /// </summary>
        protected static int MAPDLL_IsMapReady(int id) { return E.IsReady(id); }
        /// <summary>
        /// The wrappers turn only a result of 1 into true, so any other value counts as a timeout.
        /// </summary>
        protected static int MAPDLL_MapWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        /// <summary>
        /// For an object with ReadyStatus handlers, the status thread checks this every 20 ms
        /// through ForceStatusEvent and raises ReadyStatus when it returns 1.
        /// </summary>
        protected static int MAPDLL_MapHasNewData(int id) { return E.HasNewData(id); }
        /// <summary>
        /// In the wrappers shown, each bool argument to an int parameter such as on or exact is
        /// passed as 1 for true and 0 for false.
        /// </summary>
        protected static void MAPDLL_SetDoubleBuffer(int id, int on) { E.SetDoubleBuffer(id, on); }
        protected static void MAPDLL_Set3D(int id, int on) { E.Set3D(id, on); }
        protected static void MAPDLL_SetSkin(int id, byte[] skin, byte[] customSkin) { E.SetSkin(id, skin, customSkin); }
        protected static unsafe void MAPDLL_MoveCenter(int id, double* lon, double* lat) { E.MoveCenter(id, lon, lat); }
        /// <summary>
        /// mvMap.SetZoomLevel passes the addresses of fields in its own copy of the centre, so the
        /// caller's struct is never touched.
        /// </summary>
        protected static unsafe void MAPDLL_SetZoomLevel(int id, double zoom, double* lon, double* lat) { E.SetZoomLevel(id, zoom, lon, lat); }
        protected static void MAPDLL_SetRotation(int id, double radians) { E.SetRotation(id, radians); }
        protected static void MAPDLL_DrawMap(int id, int width, int height) { E.DrawMap(id, width, height); }
        protected static void MAPDLL_BlitMap(int id, IntPtr hdc, int x, int y) { E.BlitMap(id, hdc, x, y); }
        /// <summary>
        /// x and y are outputs: mvMap.LatLongToGDI passes the fields of a new mvScreenPos, so
        /// whatever is written there is the pixel returned, and anything left unwritten stays 0.
        /// </summary>
        protected static unsafe void MAPDLL_LatLongToGDI(int id, double* lon, double* lat, int* x, int* y) { E.LatLongToGDI(id, lon, lat, x, y); }

        // Address file (GNAF)
        protected static int MAPDLL_AllocateGNAF(int appId) { return E.AllocateGNAF(appId); }
        protected static void MAPDLL_FreeGNAF(int id) { E.Free(id); }
        protected static int MAPDLL_IsGNAFReady(int id) { return E.IsReady(id); }
        protected static int MAPDLL_GNAFWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        protected static int MAPDLL_GNAFHasNewData(int id) { return E.HasNewData(id); }
        /// <summary>
        /// This call answers at once: mvGNAF.ParseAddress reads the returned text as address lines
        /// without waiting for readiness.
        /// </summary>
        protected static unsafe byte* MAPDLL_ParseAddress(int id, byte[] address) { return E.ParseAddress(id, address); }
        protected static unsafe void MAPDLL_LatLongToAddress(int id, double* lon, double* lat, byte[] street, int maxDistMetres) { E.LatLongToAddress(id, lon, lat, street, maxDistMetres); }
        /// <summary>
        /// This starts a search and returns nothing. Its lines are read later through
        /// MAPDLL_GetGNAFResult, each with nine "|" fields that ParseMatches reads as indexes 0 to
        /// 8.
        /// </summary>
        protected static unsafe void MAPDLL_GetMatches(int id, byte[] number, byte[] street, byte[] type, byte[] locality, byte[] state, int minRank, int exact, double* lon, double* lat) { E.GetMatches(id, number, street, type, locality, state, minRank, exact, lon, lat); }
        /// <summary>
        /// Address, optimise, spatial, speed alert and tracking results all come from the same
        /// E.GetResult call, chosen by handle.
        /// </summary>
        protected static unsafe byte* MAPDLL_GetGNAFResult(int id) { return E.GetResult(id); }

        // Navigate
        protected static int MAPDLL_AllocateNavigate(int appId) { return E.AllocateNavigate(appId); }
        protected static void MAPDLL_FreeNavigate(int id) { E.Free(id); }
        protected static int MAPDLL_IsNavigateReady(int id) { return E.IsReady(id); }
        protected static int MAPDLL_NavigateWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        protected static int MAPDLL_NavigateHasNewData(int id) { return E.HasNewData(id); }
        /// <summary>
        /// This is separate from HasNewData: once RouteProgress has handlers, mvNavigate.PollStatus
        /// checks it on every poll and raises RouteProgress when it returns 1.
        /// </summary>
        protected static int MAPDLL_NavigateHasNewProgress(int id) { return E.NavigateHasNewProgress(id); }
        protected static void MAPDLL_SetNavigateDataSource(int id, int ds) { E.SetNavigateDataSource(id, ds); }
        protected static void MAPDLL_SetNavigateTracking(int id, int on) { E.SetNavigateTracking(id, on); }
        protected static int MAPDLL_GetNavigateParam(int id, int param) { return E.GetNavigateParam(id, param); }
        protected static void MAPDLL_SetNavigateParam(int id, int param, int value) { E.SetNavigateParam(id, param, value); }
        /// <summary>
        /// lonLats holds the n points interleaved as longitude then latitude, so it has length 2n.
        /// For example, stops (lat -33, long 151) and (lat -34, long 150) become {151, -33, 150,
        /// -34} with n = 2.
        /// </summary>
        protected static void MAPDLL_Optimise(int id, double[] lonLats, int n) { E.Optimise(id, lonLats, n); }
        protected static unsafe byte* MAPDLL_GetOptimiseResult(int id) { return E.GetResult(id); }
        /// <summary>
        /// lonLats has the same layout as in Optimise; labels is a single NUL-terminated string
        /// that holds every way point's label.
        /// </summary>
        protected static void MAPDLL_SetRoute(int id, double[] lonLats, int n, byte[] labels) { E.SetRoute(id, lonLats, n, labels); }
        /// <summary>
        /// Turns, bounding rectangle and route points each have their own call, so the three
        /// results of one route can be read in any order.
        /// </summary>
        protected static unsafe byte* MAPDLL_GetTurnsResult(int id) { return E.GetTurnsResult(id); }
        protected static unsafe byte* MAPDLL_GetRouteLatLongRect(int id) { return E.GetRouteLatLongRect(id); }
        protected static unsafe byte* MAPDLL_GetRouteLatLongPts(int id) { return E.GetRouteLatLongPts(id); }
        protected static void MAPDLL_SpeakNextTurnMsg(int id) { E.SpeakNextTurnMsg(id); }
        protected static void MAPDLL_CancelRoute(int id) { E.CancelRoute(id); }
        /// <summary>
        /// The first line holds four progress fields; ParseTurns reads the turn lines from index 1,
        /// dropping the text after the last newline.
        /// </summary>
        protected static unsafe byte* MAPDLL_GetProgressData(int id) { return E.GetProgressData(id); }

        // Spatial
        protected static int MAPDLL_AllocateSpatial(int appId) { return E.AllocateSpatial(appId); }
        protected static void MAPDLL_FreeSpatial(int id) { E.Free(id); }
        protected static void MAPDLL_SetSpatialPreferRemote(int id, int on) { E.SetSpatialPreferRemote(id, on); }
        protected static int MAPDLL_IsSpatialReady(int id) { return E.IsReady(id); }
        protected static int MAPDLL_SpatialWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        protected static int MAPDLL_SpatialHasNewData(int id) { return E.HasNewData(id); }
        /// <summary>
        /// maxDistMetres goes by pointer like the position; dataSourceIds must hold at least n ids.
        /// </summary>
        protected static unsafe void MAPDLL_HitTest(int id, double* lon, double* lat, double* maxDistMetres, int[] dataSourceIds, int n, int closestOnly, int overallClosestOnly, int getPts) { E.HitTest(id, lon, lat, maxDistMetres, dataSourceIds, n, closestOnly, overallClosestOnly, getPts); }
        protected static void MAPDLL_AddHitTestToManualDS(int id, int ds) { E.AddHitTestToManualDS(id, ds); }
        protected static unsafe byte* MAPDLL_GetSpatialResult(int id) { return E.GetResult(id); }

        // Speed alert
        protected static int MAPDLL_AllocateSpeedAlert(int appId) { return E.AllocateSpeedAlert(appId); }
        protected static void MAPDLL_FreeSpeedAlert(int id) { E.Free(id); }
        protected static void MAPDLL_SpeedAlertSetGPSTracking(int id, int on) { E.SpeedAlertSetGPSTracking(id, on); }
        protected static int MAPDLL_SpeedAlertGetGPSTracking(int id) { return E.SpeedAlertGetGPSTracking(id); }
        protected static int MAPDLL_IsSpeedAlertReady(int id) { return E.IsReady(id); }
        protected static int MAPDLL_SpeedAlertWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        protected static int MAPDLL_SpeedAlertHasNewData(int id) { return E.HasNewData(id); }
        protected static unsafe void MAPDLL_GetSpeedZone(int id, double* lon, double* lat, int heading, int time_t) { E.GetSpeedZone(id, lon, lat, heading, time_t); }
        protected static unsafe byte* MAPDLL_GetSpeedAlertResult(int id) { return E.GetResult(id); }

        // Tracking
        protected static int MAPDLL_AllocateTracking(int appId) { return E.AllocateTracking(appId); }
        protected static void MAPDLL_FreeTracking(int id) { E.Free(id); }
        protected static int MAPDLL_IsTrackingReady(int id) { return E.IsReady(id); }
        protected static int MAPDLL_TrackingWaitForReady(int id, int ms) { return E.WaitForReady(id, ms); }
        protected static int MAPDLL_TrackingHasNewData(int id) { return E.HasNewData(id); }
        /// <summary>
        /// Neither this call nor GetMailbox returns anything, so any text it produces can only be
        /// read through MAPDLL_GetTrackingResult.
        /// </summary>
        protected static void MAPDLL_GetTrackedObjects(int id) { E.GetTrackedObjects(id); }
        protected static void MAPDLL_GetMailbox(int id) { E.GetMailbox(id); }
        /// <summary>
        /// text is NUL-terminated like every other string here; deviceId, msgType and validUntil
        /// pass by value.
        /// </summary>
        protected static void MAPDLL_AddMailbox(int id, int deviceId, int msgType, byte[] text, int validUntil) { E.AddMailbox(id, deviceId, msgType, text, validUntil); }
        protected static unsafe byte* MAPDLL_GetTrackingResult(int id) { return E.GetResult(id); }
        protected static void MAPDLL_SetTrackingDataSource(int id, int ds) { E.SetTrackingDataSource(id, ds); }
    }
}
