using System;
using System.Linq;
using System.Threading;

namespace GenLib.Location {
    public class GpsSensorStatusEventArgs : EventArgs {
        public readonly GpsSensorStatus Status;
        public GpsSensorStatusEventArgs(GpsSensorStatus status) {
            Status = status;
        }
    }

    /// <summary>
    /// Shared fix filtering, moving and stopped detection, capture timing and event raising for
    /// location sources.
    /// </summary>
    public abstract class LocationProvider : ILocationProvider, IDisposable {
        static readonly string LogSource = "LocationProvider";

        #region Public members

        /************* ILocationProvider interface *************/
        #region ILocationProvider interface
        #region Connect/Disconnect

        public abstract void Connect();
        public abstract void Disconnect();

        #endregion Connect/Disconnect


        /// <summary>
        /// Handlers are removed before Disconnect, so teardown raises no events to subscribers.
        /// </summary>
        public virtual void Dispose() {
            Utils.EventHelper.RemoveAllEventHandlers(this);
            Disconnect();
            if (m_gpsSignalWatchDog != null) {
                m_gpsSignalWatchDog.Dispose();
                m_gpsSignalWatchDog = null;
            }
        }

        #endregion ILocationProvider interface

        #region Extended interface

        int m_satelliteCount = 0;
        public int SatelliteCount {
            get { return m_satelliteCount; }
            protected set {
                // The event fires only on an actual change of count.
                if (m_satelliteCount == value) return;
                m_satelliteCount = value;
                Utils.ThreadMarshaller.InvokeOnMainThread(SatelliteCountUpdated, this, EventArgs.Empty);
            }
        }

        public event EventHandler SatelliteCountUpdated;
        #endregion Extended interface

        #region GpsSensorStatus

        Timer m_gpsSignalWatchDog;
        /// <summary>
        /// Milliseconds without a fixed reading before OnSignalLost is called.
        /// </summary>
        int m_gpsSignalMaxInterval = 30000;

        /// <summary>
        /// If no GPS sentence in at least m_gpsSignalMaxInterval milliseconds, it means GPS signal is lost.
        /// </summary>
        void CheckGpsSentenceCallback(object state) {
            Utils.Log.Add(string.Format("No GPS sentence in {0} ms.", m_gpsSignalMaxInterval), LogSource);
            OnSignalLost();
        }

        /// <summary>
        /// Reset watchdog to check for incoming GPS sentence.
        /// </summary>
        protected void ResetGpsSignalWatchDog() {
            if (m_gpsSignalWatchDog == null) {
                m_gpsSignalWatchDog = new Timer(CheckGpsSentenceCallback);
            }
            // One-shot. Every fixed reading pushes the deadline out by another 30 s.
            m_gpsSignalWatchDog.Change(m_gpsSignalMaxInterval, Timeout.Infinite);
        }

        /// <summary>
        /// Stop GPS sentence watchdog.
        /// </summary>
        protected void StopGpsSentenceWatchDog() {
            if (m_gpsSignalWatchDog != null) {
                m_gpsSignalWatchDog.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        GpsSensorStatus m_status = GpsSensorStatus.Disconnected;

        public GpsSensorStatus Status {
            get {
                return m_status;
            }
            protected set {
                // Repeating the same status raises nothing.
                if (m_status == value) { return; }
                m_status = value;
                Utils.Logger.Info(LogSource, string.Format("(MAJOR-EVENT) Status is now: {0}", m_status));
                GpsSensorStatusEventArgs args = new GpsSensorStatusEventArgs(m_status);
                Utils.ThreadMarshaller.InvokeOnMainThread<GpsSensorStatusEventArgs>(StatusChanged, this, args);
            }
        }

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler<GpsSensorStatusEventArgs> StatusChanged;
        #endregion

        #region Error handling

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        protected virtual void OnErrorOccured(Exception error) {
            Utils.Log.Add(error.Message, LogSource);
            Utils.ThreadMarshaller.InvokeOnMainThread<System.IO.ErrorEventArgs>(ErrorOccured, this, new System.IO.ErrorEventArgs(error));
            // An error always leaves the status at ErrorOccured until a later fix or disconnect
            // changes it.
            Status = GpsSensorStatus.ErrorOccured;
        }

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler<System.IO.ErrorEventArgs> ErrorOccured;
        #endregion

        #region Location access
        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler<LocationEventArgs> LocationUpdated;
        
        /// <summary>
        /// Starts as a non-null, unfixed zero point, so the first-fix branch in UpdateLocation does
        /// not run with this initial value.
        /// </summary>
        GpsPoint m_latestPos = new GpsPoint();


        public GpsPoint Location {
            get { return m_latestPos; }
            protected set {
                // A reading identical in position, altitude and track raises no event and does not
                // recompute the calibrated point.
                if (GpsPoint.IsSameLocation(m_latestPos, value)) return;

                // Set everyting else here
                m_latestPos = value;
                LocationEventArgs e = new LocationEventArgs(m_latestPos);
                Utils.ThreadMarshaller.InvokeOnMainThread<LocationEventArgs>(LocationUpdated, this, e);
                // Must run after m_latestPos is assigned, because it reads the new point.
                UpateGpsPosCalibrated();
            }
        }

        /// <summary>
        /// Only fixed readings are used. Unfixed ones are dropped without resetting the watchdog.
        /// </summary>
        protected void UpdateLocation (bool isFixed, decimal lat, decimal lng, decimal speed, decimal track, decimal satellites, decimal altitude, DateTime gpsTime) {
            if (!isFixed) return;

            // Any fixed reading counts as a live signal, including ones later dropped as drift.
            ResetGpsSignalWatchDog();

            // Time Fix: time from Gps sensor may not be right. Corret it with current system time.
            DateTime currentTime = DateTime.UtcNow;
            if (gpsTime == DateTime.MinValue || gpsTime.Day == 0 || gpsTime.Month == 0) {
                gpsTime = currentTime; // if bad month, ignore time from gps
            }
            // Correct year:
            if (gpsTime.Year == currentTime.Year % 100) { // gps year has only 2-digit, invalid date replace gpsTime.Year with currentTime.Year
                gpsTime = new DateTime(currentTime.Year, gpsTime.Month, gpsTime.Day, gpsTime.Hour, gpsTime.Minute, gpsTime.Second, gpsTime.Millisecond);
            }

             GpsPoint pos = new GpsPoint(lat, lng, speed, track, satellites, altitude, gpsTime);
            pos.IsFixed = isFixed;


            // assign for the first time
            if (m_latestPos == null) {
                this.Location = pos;
                OnShouldCapture(pos);
                Status = GpsSensorStatus.Fixed;
                return;
            }
            // get distance from last fix in meters
            decimal ddist = -1;
            // sphDistance returns kilometres, so ×1000 gives metres. For example, 0.012 km becomes
            // 12 m.
            ddist = (decimal)Utils.Mapping.sphDistance( decimal.ToDouble(lng), decimal.ToDouble(lat),
                decimal.ToDouble(m_latestPos.Longitude), decimal.ToDouble(m_latestPos.Latitude)) * new decimal(1000);

            // filter large drifts
            if (Config.Vars.GpsDriftThreshold > 0 && ddist < (decimal)Config.Vars.GpsDriftThreshold) {
                CheckMovingOrStopped(pos);
                Status = GpsSensorStatus.Fixed;
                return;
            }

            // ***** compute speed in case device doesn't supply it or supplies zero
                        
            if (pos.Speed == 0) {
                // convert the ticks to milliseconds
                long milliSeconds = (gpsTime.Ticks - m_latestPos.GPSDateTime.Ticks)/10000;
                if (milliSeconds != 0) {
                    // Metres per millisecond equals kilometres per second, and ×3600 gives km/h.
                    // For example, 10 m in 1000 ms gives 0.01 × 3600 = 36 km/h.
                    speed = (ddist / milliSeconds) * 3600;
                    // filter abnormal high speeds
                    if (speed > 150) {
                        // Derived speed is capped at 150 km/h.
                        speed = 150;
                    }
                }
                // update speed of the new point
                pos.Speed = speed;

            }
            
            // ***** compute track in case device doesn't supply it
            if (pos.Track == 0) {
                // Bearing from the previous stored point to this one, used when the reading has no
                // track.
                pos.Track = (decimal)Utils.Mapping.bearingBtwPoints(
                    decimal.ToDouble(m_latestPos.Latitude), decimal.ToDouble(m_latestPos.Longitude),
                    decimal.ToDouble(lat), decimal.ToDouble(lng));
            }
            this.Location = pos;
            
            // trigger periodic capture by time            
            var lastSavedPointTime = m_lastCapturedPoint != null ? m_lastCapturedPoint.GPSDateTime : DateTime.MinValue;
            var spn = pos.GPSDateTime - lastSavedPointTime;
            // GPSInterval is in seconds. Points closer in time than that are stored but not
            // captured.
            if (spn.TotalSeconds < GenLib.Config.Vars.GPSInterval) {
                Utils.Logger.Debug(LogSource, "   Not capturing this point because of time interval={0:F2}sec", spn.TotalSeconds);
            }
            else {
                OnShouldCapture(pos);
            }
            

            // Set GPS sensor as fixed:
            Status = GpsSensorStatus.Fixed;
        }
        GpsPoint m_prevGpsPos;
        GpsPoint m_gpsPosCalibrated;


        /// <summary>
        /// This is a calibrated gps point with current speed and state. It is used for state tracking and GPS display.
        /// </summary>
        public GpsPoint GpsPosCalibrated {
            get { return m_gpsPosCalibrated; }
        }
        /// <summary>
        /// when GPS position changed, calculate current speed and state.
        /// </summary>
        void UpateGpsPosCalibrated () {
            // modify GPSPosition when current position is too close to last one.
            GpsPoint gpsPosition = new GpsPoint();
            gpsPosition.Latitude = m_latestPos.Latitude;
            gpsPosition.Longitude = m_latestPos.Longitude;
            gpsPosition.Track = m_latestPos.Track;
            gpsPosition.GPSDateTime = m_latestPos.GPSDateTime;

            double lat, lng;

            lat = decimal.ToDouble(gpsPosition.Latitude);
            lng = decimal.ToDouble(gpsPosition.Longitude);

            // To recap, speed is filtered when:
            // Current speed is less than 3 KPG.
            // And both the current points and the last point are neighbors.
            // That means that every time there is a sudden change, the filter
            // prevents the speed change for the given reading.
            // (and just a few seconds later, the speed recover itself automatically).
            // And to avoid filtering when moving slowly we need both conditions to filter.

            if (m_prevGpsPos != null
                 && Utils.Mapping.sphDistance(decimal.ToDouble(m_prevGpsPos.Longitude), decimal.ToDouble(m_prevGpsPos.Latitude), lng, lat) < 0.005
                 && m_gpsPosCalibrated != null && Utils.Mapping.sphDistance(decimal.ToDouble(m_gpsPosCalibrated.Longitude), decimal.ToDouble(m_gpsPosCalibrated.Latitude), lng, lat) < 0.01) {
                // The previous reading still advances, so slow steady motion eventually breaks out
                // of the 5 m window.
                m_prevGpsPos = gpsPosition;
                
                CheckMovingOrStopped(gpsPosition);
                return;
            }

            m_prevGpsPos = gpsPosition;

            if (m_gpsPosCalibrated != null) {

                double newTrack = Utils.Mapping.bearingBtwPoints(
                    decimal.ToDouble(m_gpsPosCalibrated.Latitude), decimal.ToDouble(m_gpsPosCalibrated.Longitude),
                    lat, lng);

                gpsPosition.Track = (decimal)newTrack;

            }
            // Must run before m_gpsPosCalibrated is replaced, because it measures speed against
            // the old calibrated point.
            CheckMovingOrStopped(gpsPosition);
            m_gpsPosCalibrated = gpsPosition;

        }


        void CheckMovingOrStopped(GpsPoint pos) {
            // The first data ever only clears the initial stopped flag; no speed is computed.
            if (m_gpsPosCalibrated == null) {	// first gps data
                OnStartMoving();
                return;
            }

            double speed;
            if (pos.Speed > 0) {
                speed = (double)pos.Speed;
            }
            else {
                double heading;
                if (!GpsPoint.GetSpeedAndHeading(m_gpsPosCalibrated, pos, out speed, out heading)) { return; }
            }
            // Zero means an identical position or no elapsed time, so the state is left as it is.
            if (speed == 0) return; // speed unknown

            // 3 km/h or slower counts as stopped, and anything faster counts as moving.
            if (speed <= 3) { // truck should be stopped; otherwise ignore
                OnStopped();
            }
            else {
                OnStartMoving();
            }
        }


        private void OnStartMoving() {
            if (m_isStopped) {
                Utils.Logger.Info(LogSource, "(MAJOR-EVENT) Truck starts moving");
                Utils.CrashReporter.TrackEvent("Truck starts moving");
                m_isStopped = false;
                Utils.ThreadMarshaller.InvokeOnMainThread(this.StartMoving, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts as true, so the first movement raises StartMoving.
        /// </summary>
        bool m_isStopped = true;
        public bool IsStopped {
            get { return m_isStopped; }
        }

        private void OnStopped() {
            if (m_isStopped) return;
            Utils.Logger.Info(LogSource, "(MAJOR-EVENT) Truck stopped");
            Utils.CrashReporter.TrackEvent("Truck stopped");
            m_isStopped = true;
            Utils.ThreadMarshaller.InvokeOnMainThread(this.Stopped, this, EventArgs.Empty);
            
        }

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler StartMoving, Stopped;

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler SignalLost;
        /// <summary>
        /// Called when GPS signal is lost.
        /// </summary>
        protected virtual void OnSignalLost() {
            // do nothing if signal already lost
            if(m_latestPos != null && m_latestPos.IsFixed) {
                Utils.Logger.Info(LogSource, "(MAJOR-EVENT) GPS signal lost.");
                Utils.CrashReporter.TrackEvent("GPS signal lost");
                m_latestPos.IsFixed = false;
                m_latestPos.Satelites = 0;
                Utils.ThreadMarshaller.InvokeOnMainThread(this.SignalLost, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event will be raised from worker thread; so handlers should use Control.Invoke to update UI
        /// </summary>
        public event EventHandler<LocationEventArgs> ShouldCapture;
        GpsPoint m_lastCapturedPoint;
        public GpsPoint LastCapturedPoint {
            get { return m_lastCapturedPoint; }
        }
        protected virtual void OnShouldCapture(GpsPoint point) {
            Utils.Logger.Info(LogSource, string.Format("Capturing location, lat={0:F8}, lng={1:F8}, track={2:F2}, speed={3:F2}, fixed={4}", point.Latitude, point.Longitude, point.Track, point.Speed, point.IsFixed));
            // Later readings are timed against this point to decide the next capture.
            m_lastCapturedPoint = point;
            LocationEventArgs args = new LocationEventArgs(point);
            Utils.ThreadMarshaller.InvokeOnMainThread<LocationEventArgs>(ShouldCapture, this, args);
        }

        #endregion Location access

        #region Debug support
        public void SetDebugGpsData(double lat, double lng, double track) {
            // Passes zero speed and track, so both are derived like a real fix. The track argument
            // is not used.
            UpdateLocation(true, (decimal)lat, (decimal)lng, 0, 0, 0, 0, DateTime.UtcNow);
        }
        #endregion Debug support

        #endregion Public members
    } // end of class LocationProvider
}
