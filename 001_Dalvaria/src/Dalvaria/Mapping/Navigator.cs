/*
 * Route requests go from a list of address matches to a coordinate array, through the engine's
 * optimiser when asked, and into SetRoute. The engine's ReadyStatus event then reaches
 * OnNavStatus, which reads turns, bounds and points and invokes whichever callback was stored
 * last. OnNavStatus is detached from ReadyStatus while optimising, so the optimiser's own ready
 * signal is not read as a route. Positions come in through two setters that drop repeats: the raw
 * one raises a change event and checks for arrival, and the calibrated one passes the position to
 * the map application. Reads of progress, speech, cancellation and disposal are wrapped, so their
 * failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenLib.Utils;
using System.Threading;
using System.Diagnostics;
using Cydelio;

namespace Dalvaria.Mapping
{
    /// <summary>
    /// Wraps a Cydelio navigate object: plans routes through the waypoints, optionally reorders
    /// them, and reports turns, progress and arrival. Callbacks are marshalled to the
    /// SynchronizationContext captured at construction.
    /// </summary>
    public class Navigator : IDisposable
    {
        private static string LogSource = "Navigator";
        /// <summary>
        /// Optimisation timeout in seconds, used when the given timeout is out of range or none is
        /// given.
        /// </summary>
        public static int DefaultOptimiseTimeout = 20;

        private mvMapApp m_mapApp;
        private mvNavigate m_nav;
        private mvGPSPos? m_gpsPos = null;
        private SynchronizationContext m_context;

        /// <summary>
        /// The previous raw position, kept so that a repeat with the same point and heading can be
        /// ignored.
        /// </summary>
        private mvGPSPos? m_prevGpsPos = null;
        private mvGPSPos? m_gpsPosCalibrated = null;

        private DateTime m_lastGpsPosCall = DateTime.MinValue;

        //WayPoints:
        private List<mvAddressMatch> m_wayPoints = new List<mvAddressMatch>();

        private mvTurn[] m_routeTurns; //Latest found route turns
        private mvLatLongRect m_routeRect; //latest found route bounds
        private mvLatLongPos[] m_routePoints; //Latest found route way points
        /// <summary>
        /// Callback of the latest route request. OnNavStatus reads it when a route becomes ready,
        /// so a newer request replaces the callback of an older pending one.
        /// </summary>
        EventHandler<FindRouteResults> m_findRouteCallback;

        /// <summary>
        /// Arrival distance in metres; the setter keeps it positive.
        /// </summary>
        double m_destinationReachedThreshold = 30;

        internal Navigator(mvMapApp mapApp)
        {
            m_mapApp = mapApp;
            // Captures the constructing thread's context. When the object is built off a UI thread
            // there is none, so a default context is used and callbacks run on the thread pool.
            m_context = SynchronizationContext.Current ?? new SynchronizationContext();

            //Allocate navigate object
            m_nav = m_mapApp.AllocateNavigate();
            m_nav.SetDataSourceID(10000);
            // Route results and progress reach this object only through these two engine events.
            m_nav.ReadyStatus += new EventHandler(OnNavStatus);
            m_nav.RouteProgress += new EventHandler(OnRouteProgress);
            m_nav.SetTracking(true);

            m_nav.GetParam(mvNavigateParamType.mvNAVPAR_TOLLS);
            m_nav.SetParam(mvNavigateParamType.mvNAVPAR_TOLLS, 0);
            m_nav.GetParam(mvNavigateParamType.mvNAVPAR_TOLLS);

            m_nav.GetParam(mvNavigateParamType.mvNAVPAR_TURN_PENALTY_WEIGHT);
            m_nav.SetParam(mvNavigateParamType.mvNAVPAR_TURN_PENALTY_WEIGHT, 50);
            m_nav.GetParam(mvNavigateParamType.mvNAVPAR_TURN_PENALTY_WEIGHT);
        }

        private Navigator()
        {

        }

        public event EventHandler GpsPosChanged;

        public mvGPSPos? GpsPos
        {
            get { return m_gpsPos; }
            set
            {
                // The previous value is kept even when the new one is null, so a position set
                // after null is compared with null and always raises events.
                m_prevGpsPos = m_gpsPos;
                m_gpsPos = value;

                // Clearing the position stores null and raises nothing.
                if (!value.HasValue)
                {
                    return;
                }

                // Only point and heading are compared, so a change in speed or altitude alone
                // raises no events.
                if (value.HasValue && m_prevGpsPos.HasValue &&
                    value.Value.nHeading == m_prevGpsPos.Value.nHeading &&
                    value.Value.oPt == m_prevGpsPos.Value.oPt)
                {
                    return;
                }

                mvGPSPos value2 = value.Value;
                
                Console.WriteLine("-------------");
                Console.WriteLine("Set GPS position to: {0}, Heading:{1}", value2.oPt, value2.nHeading);

                // Raised on the setter's thread, not through the captured context.
                if (GpsPosChanged != null)
                {
                    GpsPosChanged(this, null);
                }

                // The arrival check runs on each position change; arriving cancels the engine
                // route and raises DestinationReached on this same thread.
                if (HasReachedDestination(10))
                {
                    this.OnDestinationReached();
                }
            }
        }
        /// <summary>
        /// A calibrated position of GpsPos, the calibrated position is "snapped" onto link.
        /// </summary>
        public mvGPSPos? GpsPosCalibrated
        {
            get { return m_gpsPosCalibrated; }
            set
            {
                // Repeats are dropped by point and heading, but null always passes this check, so
                // setting null twice raises the event twice.
                if (value.HasValue && m_gpsPosCalibrated.HasValue &&
                    value.Value.nHeading == m_gpsPosCalibrated.Value.nHeading &&
                    value.Value.oPt == m_gpsPosCalibrated.Value.oPt)
                {
                    return;
                }

                m_gpsPosCalibrated = value;
                OnGpsPosCalibratedChanged();
            }
        }

        public event EventHandler GpsPosCalibratedChanged;

        private void OnGpsPosCalibratedChanged()
        {
            // The map application receives only non-null positions; subscribers are notified
            // either way.
            if (m_gpsPosCalibrated.HasValue)
            {
                m_mapApp.SetGPSPos(m_gpsPosCalibrated.Value);
            }

            if (GpsPosCalibratedChanged != null)
            {
                GpsPosCalibratedChanged(this, null);
            }
        }

        /// <summary>
        /// The live list used by the parameterless route and optimise calls; a route request with
        /// optimisation may reorder it.
        /// </summary>
        public List<mvAddressMatch> WayPoints
        {
            get { return m_wayPoints; }
        }

        public void RecalRoute()
        {

        }

        public event EventHandler RouteReady;

        public mvTurn[] RouteTurns
        {
            get { return m_routeTurns; }
        }

        public mvLatLongRect RouteRect
        {
            get { return m_routeRect; }
        }

        public mvLatLongPos[] RoutePoints
        {
            get { return m_routePoints; }
        }

        /// <summary>
        /// Blocks the calling thread until the engine finishes or the timeout passes.
        /// </summary>
        public mvOptimisePos[] Optimise(mvLatLongPos[] pos, int timeout)
        {
            if (pos == null)
            {
                throw new ArgumentNullException("pos");
            }

            if (pos.Length == 0)
            {
                return new mvOptimisePos[0];
            }

            // The timeout is in seconds and must lie between 1 and 200; 0 or 300 falls back to
            // DefaultOptimiseTimeout, which at its initial 20 means a wait of 20000 ms.
            if (timeout <= 0 || timeout > 200)
            {
                timeout = DefaultOptimiseTimeout;
            }

            // OnNavStatus is detached so the engine's ready signal after optimising is not read as
            // a route result and sent to the route callback.
            m_nav.ReadyStatus -= new EventHandler(OnNavStatus);
            m_nav.Optimise(pos);

            mvOptimisePos[] poss;//Results

            // The handler is reattached on both outcomes, before returning the result or throwing
            // the timeout.
            if (m_nav.WaitForReady(timeout * 1000))
            {
                poss = m_nav.GetOptimisedResult();
                m_nav.ReadyStatus += new EventHandler(OnNavStatus);
            }
            else
            {
                m_nav.ReadyStatus += new EventHandler(OnNavStatus);
                throw new TimeoutException(string.Format("Optimisation time-out ({0} seconds).", timeout));
            }

            return poss;
        }

        public mvOptimisePos[] Optimise(int timeout)
        {
            // Coordinates follow the order of WayPoints; an empty list gives an empty result
            // without calling the engine.
            mvLatLongPos[] pos = new mvLatLongPos[m_wayPoints.Count];

            for (int index = 0; index < m_wayPoints.Count; ++index)
            {
                pos[index] = m_wayPoints[index].oPt;
            }

            return this.Optimise(pos, timeout);
        }

        public mvOptimisePos[] Optimise()
        {
            return this.Optimise(DefaultOptimiseTimeout);
        }

        public void BeginFindRoute()
        {
            // Results are stored in the route fields before RouteReady fires, so handlers can read
            // RouteTurns, RouteRect and RoutePoints. Optimisation is requested here but takes
            // effect only with four or more waypoints.
            this.BeginFindRoute(m_wayPoints, true, (object sender, FindRouteResults args) =>
                {
                    m_routeTurns = args.Turns;
                    m_routeRect = args.LatLongRect;
                    m_routePoints = args.Points;

                    this.OnRouteReady(args);
                });
        }

        public void BeginFindRoute(bool optimise)
        {
            // Same as the overload above, with the caller choosing whether to optimise; when
            // optimisation runs, WayPoints is reordered in place.
            this.BeginFindRoute(m_wayPoints, optimise, (object sender, FindRouteResults args) =>
                {
                    m_routeTurns = args.Turns;
                    m_routeRect = args.LatLongRect;
                    m_routePoints = args.Points;

                    this.OnRouteReady(args);
                });
        }

        private void OnRouteReady(FindRouteResults args)
        {
            if (RouteReady != null)
            {
                RouteReady(this, args);
            }
        }

        public void BeginFindRoute(List<mvAddressMatch> waypoints, bool optimise, EventHandler<FindRouteResults> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // A null or empty list returns without a route request, so this callback is never
            // called and the earlier stored callback stays in place.
            if (waypoints == null || waypoints.Count <= 0)
            {
                return;
            }

            mvLatLongPos[] wayPoints = new mvLatLongPos[waypoints.Count];

            for (int index = 0; index < waypoints.Count; ++index)
            {
                wayPoints[index] = waypoints[index].oPt;
            }

            //Optimise
            if (optimise && waypoints.Count > 3)
            {
                // Only lists of more than three waypoints get here. The handler is detached as in
                // Optimise, and the loop below polls every 200 ms with no timeout, blocking the
                // caller until the engine is ready.
                m_nav.ReadyStatus -= new EventHandler(OnNavStatus);
                m_nav.Optimise(wayPoints);

                while (!m_nav.IsReady())
                {
                    Thread.Sleep(200);
                }

                mvOptimisePos[] o = m_nav.GetOptimisedResult();

                mvAddressMatch[] waypointsResults = new mvAddressMatch[waypoints.Count];
                mvLatLongPos[] wayPointsResults = new mvLatLongPos[o.Length];

                // Each result's nOptimisedPos is the new index of the waypoint at the same input
                // index, so the results are taken to be in input order. For A, B, C, D with
                // positions 0, 2, 1, 3, the new order is A, C, B, D.
                for (int index = 0; index < o.Length; ++index)
                {
                    int pos = o[index].nOptimisedPos;
                    wayPointsResults[pos] = o[index].oPt;
                    waypointsResults[pos] = waypoints[index];
                }

                m_nav.ReadyStatus += new EventHandler(OnNavStatus);

                wayPoints = wayPointsResults;

                //Will change order of waypoints.
                waypoints.Clear();
                // The caller's list is rewritten in the new order; through the overloads without a
                // list argument, this list is WayPoints itself.
                foreach (var wp in waypointsResults)
                {
                    waypoints.Add(wp);
                }
            }

            // Joins each waypoint's street name and type with '|', including a trailing one, for
            // example "Main St|High Rd|". It is built after any reordering, so it follows the
            // coordinate order.
            string sWPs = string.Empty;
            for (int index = 0; index < waypoints.Count; ++index)
            {
                string addr = waypoints[index].sStreetName + " " + waypoints[index].sStreetType;
                sWPs += addr + "|";
            }

            // Stored before SetRoute so that it is in place when the engine's ready notification
            // arrives.
            m_findRouteCallback = callback;
            m_nav.SetRoute(wayPoints, sWPs);
        }

        private void OnNavStatus(object sender, EventArgs e)
        {
            mvNavigate m = sender as mvNavigate;

            // Any ready signal that arrives while this handler is attached is treated as a
            // finished route.
            if (m != null && m.IsReady())
            {
                FindRouteResults args = new FindRouteResults();
                bool hasError = false;

                // If any of the three reads throws, the error is logged and no callback is made.
                try
                {
                    args.Turns = m.GetTurnsResult();
                    args.LatLongRect = m.GetLatLongRect();
                    args.Points = m.GetLatLongPts();
                }
                catch (Exception ex)
                {
                    Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
                    hasError = true;
                }

                if (!hasError)
                {
                    if (m_findRouteCallback != null)
                    {
                        // The callback field is read when the posted work runs, not when it is
                        // posted, so a request made in between receives this result.
                        m_context.Post((state) =>
                            {
                                m_findRouteCallback(this, state as FindRouteResults);
                            }, args);
                    }
                }
            }
        }

        /// <summary>
        /// Get the next turn
        /// </summary>
        public mvTurn? NextTurn
        {
            get
            {
                mvRouteProgress prog = this.GetRouteProgress();
                if (prog.oNextTurns == null || prog.oNextTurns.Length == 0)
                {
                    return null;
                }

                return prog.oNextTurns[0];
            }
        }

        /// <summary>
        /// Both this and TimeToNextTurn return -1 when there is no next turn; otherwise they return
        /// the turn's own values, measured from the last turn.
        /// </summary>
        public double DistToNextTurn
        {
            get
            {
                mvTurn? next = this.NextTurn;

                return !next.HasValue ? -1 : next.Value.nMetresFromLastTurn;
            }
        }

        public double TimeToNextTurn
        {
            get
            {
                mvTurn? next = this.NextTurn;

                return !next.HasValue ? -1d : next.Value.nMinsFromLastTurn;
            }
        }

        /// <summary>
        /// Speech failures are only logged.
        /// </summary>
        public void SpeakNextTurnMsg()
        {
            try
            {
                m_nav.SpeakNextTurnMsg();
            }
            catch (Exception ex)
            {
                Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
            }
        }

        public double DestinationReachedThreshold
        {
            get { return m_destinationReachedThreshold; }
            set
            {
                // Zero and negative values are refused, because arrival needs a remaining distance
                // strictly below the threshold.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("DestinationReachedThreshold");
                }

                m_destinationReachedThreshold = value;
            }
        }

        /// <summary>
        /// Arrival means the next turn is a destination turn and the destination is closer than the
        /// threshold in metres. The parameter is not used.
        /// </summary>
        private bool HasReachedDestination(double metrePerDegree)
        {
            if (!m_gpsPos.HasValue)
            {
                return false;
            }

            mvTurn? nextTurn = this.NextTurn;
            if (!nextTurn.HasValue)
            {
                return false;
            }

            // Arrival needs both a destination-type next turn and a remaining distance under the
            // threshold; with the default of 30, 25 metres to go counts as arrival and 30 does
            // not.
            bool result = (nextTurn.Value.eTurnType == mvNavigateTurnType.mvNAVTURN_DESTINATION_LEFT ||
                nextTurn.Value.eTurnType == mvNavigateTurnType.mvNAVTURN_DESTINATION_RIGHT ||
                nextTurn.Value.eTurnType == mvNavigateTurnType.mvNAVTURN_DESTINATION_STRAIGHT) &&
                this.GetRouteProgress().nMetresToDest < m_destinationReachedThreshold;

            return result;
        }

        public event EventHandler DestinationReached;

        private void OnDestinationReached()
        {
            // The engine route is cancelled directly, so RouteCancelled is not raised on arrival;
            // a failed cancel is logged and DestinationReached still fires.
            try
            {
                m_nav.CancelRoute();
            }
            catch (Exception ex)
            {
                Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", ex.Message, ex.StackTrace), LogSource);
            }

            if (this.DestinationReached != null)
            {
                this.DestinationReached(this, null);
            }
        }

        public event EventHandler ProgressUpdated;

        private void OnRouteProgress(object sender, EventArgs e)
        {
            mvNavigate nav = sender as mvNavigate;

            if (nav != null && nav.IsReady())
            {
                System.Console.WriteLine("OnRouteProgress========");

                if (this.ProgressUpdated != null)
                {
                    // Progress events are posted to the captured context with the engine's
                    // original EventArgs.
                    m_context.Post((state) =>
                    {
                        this.ProgressUpdated(this, state as EventArgs);

                    }, e);
                }
            }
        }

        public mvRouteProgress GetRouteProgress()
        {
            // This starting value is returned when there is no engine object or the read throws.
            mvRouteProgress result = new mvRouteProgress();

            if (m_nav != null)
            {
                try
                {
                    result = m_nav.GetProgressData();
                }
                catch (Exception e)
                {
                    Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
                }
            }

            return result;
        }

        public event EventHandler RouteCancelled;

        /// <summary>
        /// RouteCancelled is raised on the caller's thread whenever the engine object exists, even
        /// if the cancel call failed.
        /// </summary>
        public void CancelRoute()
        {
            if (m_nav != null)
            {
                try
                {
                    m_nav.CancelRoute();
                }
                catch (Exception e)
                {
                    Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
                }


                if (RouteCancelled != null)
                {
                    RouteCancelled(this, null);
                }
            }
        }

        public void Dispose()
        {
            // Cancelling first means Dispose raises RouteCancelled to any subscribers still
            // attached.
            this.CancelRoute();

            if (m_nav != null)
            {
                try
                {
                    m_nav.Dispose();
                }
                catch (Exception e)
                {
                    Log.Add(string.Format("CydeLio error: {0}. STACK:{1}", e.Message, e.StackTrace), LogSource);
                }
            }
        }
    }
}
