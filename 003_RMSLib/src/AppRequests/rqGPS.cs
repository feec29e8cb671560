/*
 * Turns GPS points into queued location data. Each point is formatted into one
 * underscore-separated string of time, longitude, latitude, satellites, altitude, speed and track.
 * The string is merged into any waiting "gps" requests, or otherwise queued as its own request
 * when the point is fixed, and it is always posted to the UI. PointCount counts every non-null
 * point passed to Send.
 */
using System;
using System.Collections;
using GenLib.Threads;
using GenLib.Utils;
using GenLib.Location;

namespace RMSLib.AppRequests
{
    public class rqGPS
    {
        public static void Capture()
        {
            Send(GenLib.Device.Peripheries.GPS.Location);
        }

        public static int PointCount
        {
            get { return _points; }
        }


        public static void ShouldCapture(GpsPoint point)
        {
            tThreads.GPSThread.ResetTimer = true;
            Send(point);
        }

        private static int _points = 0;

        private static void Send(GpsPoint p)
        {
            if (p == null)
            {
                return;
            }

            decimal s_la = p.Latitude;
            decimal s_lo = p.Longitude;
            decimal s_sat = p.Satelites;
            decimal s_alt = p.Altitude;
            decimal s_spd = p.Speed;
            decimal s_trk = p.Track;
            DateTime s_gpsTime = p.GPSDateTime;
            bool s_fix = p.IsFixed;

            // A point with zero latitude, zero longitude and no fix counts as no data, and its
            // string is then left out of any request.
            bool noData = ((s_la == decimal.Zero) && (s_lo == decimal.Zero) && (!s_fix));
            _points++;

            // Add GPS String to last Capture Type if required
            string s_gps = General.ToProgressDateTime(s_gpsTime) + "_" +
                s_lo.ToString("##0.000000") + "_" + s_la.ToString("##0.000000") + "_" +
                s_sat.ToString("#0") + "_" + s_alt.ToString("####0") + "_" + s_spd.ToString("##0") + "_" +
                s_trk.ToString("##0.00");
            // Each waiting request key returned for "gps" receives the G entry; when there is no
            // data, an empty table is passed instead.
            bool mergedIntoOtherGps = false;
            if (tQueue.HasWaitingRequests)
            {
                Hashtable ht = new Hashtable();
                if (!noData)
                {
                    ht["G"] = s_gps;
                }
                var reqKeys = tQueue.GetWaitingRequests("gps");
                foreach (var reqKey in reqKeys)
                {
                    mergedIntoOtherGps = true;
                    tQueue.SetWaitingRequest((string)reqKey, ht);
                }
            }

            // do not add dummy gps or repeat gps request if a gps request exist (during rtc accept/dispatcher mode check_ack)
            if (!mergedIntoOtherGps && s_fix && !tQueue.CombineGpsRequest(s_gps))
            {
                // Reached only when nothing was merged, the point is fixed and CombineGpsRequest
                // returned false.
                Hashtable ht = new Hashtable();
                if (!noData)
                {
                    ht["G"] = s_gps;
                    // The request type is "gps" during an active session and "gps2" otherwise.
                    tQueue.AddRequest(App.aSession.HasActiveSession ? "gps" : "gps2", ht);
                }
            }

            //not wrapped up inside s_fix so gps panel indicate GPS not fixed
			tUIMessage.Add("gps", s_gps);
        }
    }
}
