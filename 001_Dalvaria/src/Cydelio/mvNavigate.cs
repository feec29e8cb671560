/*
 * Wraps an engine navigate handle: route parameters, stop-order optimisation, route planning, and
 * progress along the route while the application's GPS position moves (with tracking on).
 * Optimise and SetRoute work asynchronously (ReadyStatus / WaitForReady); RouteProgress is raised
 * on the status thread when the engine has new progress. Result lines:
 *
 *  optimised stop:  <long>|<lat>|<new position>
 *  turn:            <long>|<lat>|<turn type>|<street>|<metres from last turn>|<mins from last turn>|
 *                   <roundabout exit>|<metres inside tunnel>|<traffic lights 0/1>|<roundabout 0/1>|<ferry 0/1>
 *  route point:     <long>|<lat>
 *  progress:        <metres to dest>|<mins to dest>|<new next turn 0/1>|<next turn index>, then the
 *                   turns still ahead, the next one first
 */
using System;
using System.Globalization;
using System.Text;

namespace Cydelio
{
    public class mvNavigate : mvBase
    {
        EventHandler m_routeProgress;

        internal mvNavigate(int nAppID)
            : base()
        {
            m_nID = MAPDLL_AllocateNavigate(nAppID);
        }

        ~mvNavigate()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                MAPDLL_FreeNavigate(m_nID);
            }
        }

        public override int GetReadyStatus()
        {
            return MAPDLL_IsNavigateReady(m_nID);
        }

        public override bool WaitForReady(int nTimeoutMS)
        {
            return MAPDLL_NavigateWaitForReady(m_nID, nTimeoutMS) == 1;
        }

        public override bool ForceStatusEvent()
        {
            return MAPDLL_NavigateHasNewData(m_nID) == 1;
        }

        /// <summary>
        /// Raised on the status thread when progress along the route has changed.
        /// </summary>
        public event EventHandler RouteProgress
        {
            add { m_routeProgress += value; Watch(); }
            remove { m_routeProgress -= value; }
        }

        protected override bool PollStatus()
        {
            bool keep = base.PollStatus();
            EventHandler handler = m_routeProgress;
            if (handler == null || m_bDisposed)
                return keep;
            if (MAPDLL_NavigateHasNewProgress(m_nID) == 1)
                handler(this, EventArgs.Empty);
            return true;
        }

        public void SetDataSourceID(int nDataSourceID)
        {
            MAPDLL_SetNavigateDataSource(m_nID, nDataSourceID);
        }

        // Progress follows the application's GPS position while tracking is on.
        public void SetTracking(bool bTracking)
        {
            MAPDLL_SetNavigateTracking(m_nID, bTracking ? 1 : 0);
        }

        public int GetParam(mvNavigateParamType eParam)
        {
            return MAPDLL_GetNavigateParam(m_nID, (int)eParam);
        }

        public void SetParam(mvNavigateParamType eParam, int nValue)
        {
            MAPDLL_SetNavigateParam(m_nID, (int)eParam, nValue);
        }

        public void Optimise(mvLatLongPos[] oPts)
        {
            MAPDLL_Optimise(m_nID, ToLongLats(oPts), oPts.Length);
            // Get results with GetOptimisedResult()
        }

        public unsafe mvOptimisePos[] GetOptimisedResult()
        {
            string[] sLines = BytesToString(MAPDLL_GetOptimiseResult(m_nID)).Split('\n');
            mvOptimisePos[] res = new mvOptimisePos[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < res.Length; i++)
            {
                string[] s = sLines[i].Split('|');
                res[i].oPt = ParsePt(s, 0);
                res[i].nOptimisedPos = Convert.ToInt32(s[2], CultureInfo.InvariantCulture);
            }
            return res;
        }

        // sLabels holds one "|"-terminated label per way point.
        public void SetRoute(mvLatLongPos[] oPts, string sLabels)
        {
            MAPDLL_SetRoute(m_nID, ToLongLats(oPts), oPts.Length, ToCharStar(sLabels));
            // Get results with GetTurnsResult(), GetLatLongRect() and GetLatLongPts()
        }

        public unsafe mvTurn[] GetTurnsResult()
        {
            return ParseTurns(BytesToString(MAPDLL_GetTurnsResult(m_nID)).Split('\n'), 0);
        }

        public unsafe mvLatLongRect GetLatLongRect()
        {
            return mvMapApp.ParseRect(BytesToString(MAPDLL_GetRouteLatLongRect(m_nID)));
        }

        public unsafe mvLatLongPos[] GetLatLongPts()
        {
            string[] sLines = BytesToString(MAPDLL_GetRouteLatLongPts(m_nID)).Split('\n');
            mvLatLongPos[] pts = new mvLatLongPos[Math.Max(sLines.Length - 1, 0)];
            for (int i = 0; i < pts.Length; i++)
            {
                pts[i] = ParsePt(sLines[i].Split('|'), 0);
            }
            return pts;
        }

        public void SpeakNextTurnMsg()
        {
            MAPDLL_SpeakNextTurnMsg(m_nID);
        }

        public void CancelRoute()
        {
            MAPDLL_CancelRoute(m_nID);
        }

        public unsafe mvRouteProgress GetProgressData()
        {
            string[] sLines = BytesToString(MAPDLL_GetProgressData(m_nID)).Split('\n');
            mvRouteProgress prog = new mvRouteProgress();
            string[] s = sLines[0].Split('|');
            // Without a route the engine leaves no progress line, and the default is returned.
            if (s.Length > 3)
            {
                prog.nMetresToDest = Convert.ToInt32(s[0], CultureInfo.InvariantCulture);
                prog.nMinsToDest = Convert.ToDouble(s[1], CultureInfo.InvariantCulture);
                prog.bIsNewNextTurn = s[2] == "1";
                prog.nNextTurnIndex = Convert.ToInt32(s[3], CultureInfo.InvariantCulture);
                prog.oNextTurns = ParseTurns(sLines, 1);
            }
            return prog;
        }

        static mvTurn[] ParseTurns(string[] sLines, int nFirst)
        {
            mvTurn[] turns = new mvTurn[Math.Max(sLines.Length - 1 - nFirst, 0)];
            for (int i = 0; i < turns.Length; i++)
            {
                string[] s = sLines[nFirst + i].Split('|');
                turns[i].oPt = ParsePt(s, 0);
                turns[i].eTurnType = (mvNavigateTurnType)Convert.ToInt32(s[2], CultureInfo.InvariantCulture);
                turns[i].sStreetName = s[3];
                turns[i].nMetresFromLastTurn = Convert.ToInt32(s[4], CultureInfo.InvariantCulture);
                turns[i].nMinsFromLastTurn = Convert.ToDouble(s[5], CultureInfo.InvariantCulture);
                turns[i].nRoundaboutExitNum = Convert.ToInt32(s[6], CultureInfo.InvariantCulture);
                turns[i].nMetresInsideTunnel = Convert.ToInt32(s[7], CultureInfo.InvariantCulture);
                turns[i].bAtTrafficLights = s[8] == "1";
                turns[i].bAtRoundabout = s[9] == "1";
                turns[i].bAtFerry = s[10] == "1";
            }
            return turns;
        }

        static mvLatLongPos ParsePt(string[] s, int nAt)
        {
            return new mvLatLongPos(Convert.ToDouble(s[nAt + 1], CultureInfo.InvariantCulture),
                Convert.ToDouble(s[nAt], CultureInfo.InvariantCulture));
        }

        static double[] ToLongLats(mvLatLongPos[] oPts)
        {
            double[] d = new double[oPts.Length * 2];
            for (int i = 0; i < oPts.Length; i++)
            {
                d[2 * i] = oPts[i].nLong;
                d[2 * i + 1] = oPts[i].nLat;
            }
            return d;
        }
    }
}
