/*
 * Wraps an OpenNETCF serial GPS receiver as a LocationProvider. Connect builds a fresh receiver,
 * wires its events, reads the port and baud from configuration and starts it. Fix events are
 * turned into signed decimal coordinates with a repaired timestamp and passed to UpdateLocation.
 * Creation and teardown of the receiver happen under m_lock, and DoDisconnect is the one teardown
 * path, used by Connect, Disconnect and a stopped comm state. m_autoReconnect decides whether a
 * lost signal triggers a new Connect, and only Disconnect clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GenLib.Location {
    public class LocationEventArgs : EventArgs {
        public readonly GpsPoint Location;
        public LocationEventArgs(GpsPoint point) {
            Location = point;
        }
    }

    public class GpsSensor : LocationProvider, IDisposable {
        OpenNETCF.IO.Serial.GPS.GPS m_gps;
        /// <summary>
        /// Guards creation, configuration and teardown of m_gps so that Connect and DoDisconnect
        /// running on different threads do not interleave.
        /// </summary>
        readonly object m_lock = new object();
        readonly string LogSource = "GpsSensor";
        bool m_autoReconnect = true;

        public override void Connect() {
            // Tearing down first means a repeated Connect never leaves two receivers running. It
            // also sets Status to Disconnected, and that status stays if no port is configured.
            DoDisconnect();
            bool shouldFireStatusChanged = false;
            lock (m_lock) {
                m_gps = new OpenNETCF.IO.Serial.GPS.GPS();

                m_gps.GpsStatus += new OpenNETCF.IO.Serial.GPS.GPS.GpsStatusEventHandler(_GPS_GpsStatus);
                m_gps.GpsCommState += new OpenNETCF.IO.Serial.GPS.GPS.GpsCommStateEventHandler(_GPS_GpsCommState);
                m_gps.Satellite += new OpenNETCF.IO.Serial.GPS.GPS.SatelliteEventHandler(_GPS_Satellite);
                m_gps.Fix += new OpenNETCF.IO.Serial.GPS.GPS.FixEventHandler(GPS_Fix);
                m_gps.Error += _GPS_Error;
                // Trace settings are pushed to the brand-new receiver here, so values set by
                // TurnOnTrace before connecting take effect now.
                UpdateTraceFileSettings();
                // A false result means there is no usable port: the receiver stays created and
                // subscribed but is not started.
                shouldFireStatusChanged = ConnectToSerialPort();
                if (shouldFireStatusChanged) {
                    Utils.Log.Add("Starting GPS...", LogSource);
                    m_gps.Start();
                    m_autoReconnect = true;
                    ResetGpsSignalWatchDog();
                }
            }
            if (shouldFireStatusChanged) {
                Status = GpsSensorStatus.Searching; // searching for satellite
            }
        }

        void _GPS_Satellite(object sender, OpenNETCF.IO.Serial.GPS.objSatellite[] satellites) {
            Console.WriteLine("_GPS_Satellite={0}", satellites == null ? "NULL" : satellites.Length.ToString());
            // A null array counts as zero satellites.
            SatelliteCount = satellites == null ? 0 : satellites.Length;
        }

        void _GPS_GpsCommState(object sender, OpenNETCF.IO.Serial.GPS.GpsCommStateEventArgs e) {
            // Only the Stopped state is acted on; teardown runs before the watchdog reset.
            if (e.State == OpenNETCF.IO.Serial.GPS.States.Stopped) {
                Utils.Logger.Info(LogSource, "GPS com port stopped.");
                DoDisconnect();
                ResetGpsSignalWatchDog();
            }
        }

        void _GPS_GpsStatus(object sender, OpenNETCF.IO.Serial.GPS.GpsStatusEventArgs e) {
            Utils.Logger.Info(LogSource, string.Format("_GPS_GpsStatus={0}", e.GpsStatus));
        }

        public override void Disconnect() {
            // Cleared before teardown so that a signal-lost callback arriving afterwards does not
            // reconnect.
            m_autoReconnect = false;
            DoDisconnect();
        }

        void DoDisconnect() {
            Utils.Log.Add("Disconnecting...", LogSource);
            StopGpsSentenceWatchDog();
            lock (m_lock) {
                if (m_gps != null) {
                    Utils.EventHelper.RemoveAllEventHandlers(m_gps);
                    m_gps.Stop();
                    // Wait to stop:
                    DateTime t0 = DateTime.Now;
                    // Polls every 100 ms and gives up after 5 seconds, so m_gps is set to null
                    // even if the receiver never reports Stopped.
                    while (m_gps.State != OpenNETCF.IO.Serial.GPS.States.Stopped && (DateTime.Now - t0).TotalSeconds < 5) {
                        Thread.Sleep(100);
                    }
                    m_gps = null;
                }
            }
            Status = GpsSensorStatus.Disconnected;
        }

        /// <summary>
        /// Last port and baud read from config, compared on each connect to detect a change.
        /// </summary>
        string m_comPort = string.Empty;
        string m_baudRate = string.Empty;
        void _GPS_Error(object sender, Exception exception, string message, string gps_data) {
            string err = string.Format("{0} ({1}); Data:{2}", message, exception == null ? "NONE" : exception.Message, gps_data);
            OnErrorOccured(new ApplicationException(err));
        }

        private bool ConnectToSerialPort() {
            // Get GPS com config whenever we connect to GPS device.
            string port = GenLib.Config.Vars.GPSCom;
            string baud = GenLib.Config.Vars.GPSBaud;
            Utils.Log.Add(string.Format("Connecting GPS to port=\"{0}\", baud=\"{1}\"...", port, baud), LogSource);
            bool changed = false;
            // Only a change from the remembered values sets changed, so an unusable port raises
            // the error once per new setting rather than on every reconnect attempt.
            if (m_comPort != port || m_baudRate != baud) {
                Utils.Log.Add(string.Format("GPS COM settings: Port=\"{0}\", Baud=\"{1}\"", port, baud), LogSource);
                m_comPort = port;
                m_baudRate = baud;
                changed = true;
            }
            // An empty port, or "NONE" in any letter case, means no GPS is configured.
            if (string.IsNullOrEmpty(port) || port.Equals("NONE", StringComparison.OrdinalIgnoreCase)) {
                if (changed) {
                    string err = string.Format("Couldn't connect to GPS device: Port=\"{0}\", Baud=\"{1}\"", port, baud);
                    OnErrorOccured(new ApplicationException(err)); // event will be raised asynchronously
                }
                return false;
            }

            m_gps.ComPort = port;
            Utils.Logger.Info(LogSource, string.Format("Gps ComPort set to: \"{0}\"", port));
            // Unknown or empty baud strings fall back to 9600; for example, "115200" ends up at
            // 9600.
            switch (baud) {
                case "14400":
                    m_gps.BaudRate = 14400;
                    break;
                case "9600":
                    m_gps.BaudRate = 9600;
                    break;
                case "38400":
                    m_gps.BaudRate = 38400;
                    break;
                case "4800":
                    m_gps.BaudRate = 4800;
                    break;
                default:
                    m_gps.BaudRate = 9600;
                    break;
            }
            
            Utils.Logger.Info(LogSource, string.Format("Gps COM:{0}, BaudRate:{1}", port, m_gps.BaudRate));
            return true;
        }

        void GPS_Fix(object sender, OpenNETCF.IO.Serial.GPS.objPosition pos, OpenNETCF.IO.Serial.GPS.FixType fixtype) {
            Utils.Logger.Debug(LogSource, "### GPS_Fix event: pos=({0}, {1}), fixtype={2}", pos.Latitude_Decimal, pos.Longitude_Decimal, fixtype);
            decimal lat = (decimal)(pos.Latitude_Decimal);
            decimal lng = (decimal)(pos.Longitude_Decimal);
            // Values arrive unsigned; any latitude direction other than North and any longitude
            // direction other than East is negated, so 33.5 South becomes -33.5.
            if (pos.DirectionLatitude != OpenNETCF.IO.Serial.GPS.CardinalDirection.North) { lat = -lat; }
            if (pos.DirectionLongitude != OpenNETCF.IO.Serial.GPS.CardinalDirection.East) { lng = -lng; }

            // Time Fix: time from Gps sensor may not be right.
            DateTime t1 = pos.SatTime;
            DateTime t2 = System.DateTime.UtcNow;
            // A missing satellite time is replaced by the current UTC time.
            if (t1 == DateTime.MinValue || t1.Day == 0 || t1.Month == 0) {
                t1 = t2;
            }
            // A year below 100 is treated as incomplete and replaced by the current UTC year,
            // keeping the month, day and clock time from the receiver.
            if (t1.Year < 100) {
                t1 = new DateTime(t2.Year, t1.Month, t1.Day, t1.Hour, t1.Minute, t1.Second, t1.Millisecond);
            }
            // Speed and track are passed as 0 here, and the first argument is true for every fix
            // event.
            UpdateLocation(true, lat, lng, 0, 0, pos.Satellites_Used, pos.Altitude, t1);
        }

        protected override void OnSignalLost() {
            base.OnSignalLost();
            // Reconnects only while m_autoReconnect is set, so after Disconnect a lost signal runs
            // only the base handling.
            if (m_autoReconnect) {
                Connect();
            }
        }

        private void UpdateTraceFileSettings() {
            // m_gps is read once into a local, so a concurrent teardown that sets the field to
            // null between the check and the assignments cannot cause a null dereference.
            OpenNETCF.IO.Serial.GPS.GPS gps = m_gps;
            if (gps != null) {
                gps.TraceOn = TraceOn;
                gps.TraceFile = TraceFileName;
            }
            Utils.Logger.Info(LogSource, string.Format("TraceOn: {0}. File: \"{1}\"", TraceOn, TraceFileName));
        }

        public void TurnOnTrace (string filename) {
            // The values are stored even when no receiver exists; Connect applies them later.
            TraceOn = true;
            TraceFileName = filename;
            UpdateTraceFileSettings();
        }

        public Boolean TraceOn { get; private set; }
        public String TraceFileName { get; private set; }
        public void TurnOffTrace () {
            // Only the flag changes; TraceFileName keeps its last value.
            TraceOn = false;
            UpdateTraceFileSettings();
        }
    } // end of class GpsSensor
}
