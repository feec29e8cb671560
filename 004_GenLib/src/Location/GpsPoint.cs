/*
 * Holds one GPS reading as mutable decimal fields, plus flags for whether it has a fix and whether
 * it has been sent, and offers two static helpers over pairs of readings. IsSameLocation compares
 * two positions exactly. GetSpeedAndHeading passes the coordinates of two readings to
 * Utils.Mapping for distance and bearing, and divides the distance by the time between their
 * timestamps.
 */
using System;

namespace GenLib.Location {
    public class GpsPoint {
        private decimal _Latitude;
        private decimal _Longitude;
        private DateTime _GPSDateTime;
        private decimal _Speed;
        private decimal _Track;
        private decimal _Satelites;
        private decimal _Altitude;

        private bool _Sent;

        /// <summary>
        /// Neither constructor sets _isFixed, so a new point starts unfixed (false) until IsFixed
        /// is assigned.
        /// </summary>
        private bool _isFixed;
        /// <summary>
        /// Chains to the full constructor with every numeric value zero and the current UTC time as
        /// the timestamp.
        /// </summary>
        public GpsPoint () : this(0, 0, 0, 0, 0, 0, DateTime.UtcNow){
            
        }

        /// <summary>
        /// Null on either side gives false instead of throwing. The comparison is exact decimal
        /// equality on latitude, longitude, altitude and track and ignores speed, satellites and
        /// time, so two readings taken at one spot at different times count as the same.
        /// </summary>
        public static bool IsSameLocation(GpsPoint a, GpsPoint b) {
            if (a == null || b == null) {
                return false;
            }
            return (a.Latitude == b.Latitude && a.Longitude == b.Longitude && a.Altitude == b.Altitude && a.Track == b.Track);
        }

        public GpsPoint ( decimal Latitude, decimal Longitude, decimal Speed, decimal Track, decimal Satelites, decimal Altitude, DateTime GPSDateTime) {
            _Latitude = Latitude;
            _Longitude = Longitude;
            _Speed = Speed;
            _Track = Track;
            _Satelites = Satelites;
            _Altitude = Altitude;
            _GPSDateTime = GPSDateTime;
            // A new point always starts unsent; only the Sent setter changes this.
            _Sent = false;
        }

        public decimal Latitude {
            get {
                return this._Latitude;
            }
            set {
                this._Latitude = value;
            }
        }

        public decimal Longitude {
            get {
                return this._Longitude;
            }
            set {
                this._Longitude = value;
            }
        }

        public decimal Speed {
            get {
                return this._Speed;
            }
            set {
                this._Speed = value;
            }
        }

        public decimal Track {
            get {
                return this._Track;
            }
            set {
                this._Track = value;
            }
        }

        public decimal Satelites {
            get {
                return this._Satelites;
            }
            set {
                this._Satelites = value;
            }
        }

        public decimal Altitude {
            get {
                return this._Altitude;
            }
            set {
                this._Altitude = value;
            }
        }

        public DateTime GPSDateTime {
            get {
                return this._GPSDateTime;
            }
            set {
                this._GPSDateTime = value;
            }
        }

        public bool IsFixed {
            get {
                return _isFixed;
            }
            set {
                _isFixed = value;
            }
        }

        public bool Sent {
            get {
                return this._Sent;
            }
            set {
                this._Sent = value;
            }
        }

        /// <summary>
        /// Both out values are zeroed first, so a false return always leaves speed and heading at
        /// 0. Example: points 1.5 km apart with timestamps 6 minutes apart give hours = 0.1 and
        /// speedKPH = 15.
        /// </summary>
        public static bool GetSpeedAndHeading(GpsPoint prev, GpsPoint curr, out double speedKPH, out double heading) {
            speedKPH = 0;
            heading = 0;
            // Identical latitude and longitude return false before any distance or time work;
            // altitude plays no part here.
            if (prev.Latitude == curr.Latitude && prev.Longitude == curr.Longitude) {
                return false;
            }

            // sphDistance takes longitude first, while bearingBtwPoints below takes latitude
            // first; keep each argument order when editing.
            double distance = Utils.Mapping.sphDistance((double)prev.Longitude, (double)prev.Latitude, (double)curr.Longitude, (double)curr.Latitude); // in KM

            TimeSpan span = curr.GPSDateTime - prev.GPSDateTime;
            double hours = span.TotalHours;
            // A zero or negative span (same timestamp, or curr earlier than prev) returns false,
            // which also avoids dividing by zero.
            if (hours > 0) {
                speedKPH = distance / hours;
                heading = Utils.Mapping.bearingBtwPoints((double)prev.Latitude, (double)prev.Longitude, (double)curr.Latitude, (double)curr.Longitude);
                return true;
            }
            return false;
        }
    }
}
