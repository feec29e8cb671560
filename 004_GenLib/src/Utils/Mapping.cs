/*
 * Great-circle geometry on a spherical earth (mean radius 6371.0088 km): the distance between two
 * points in kilometres (haversine formula) and the initial compass bearing from one point to
 * another. Note the argument orders: sphDistance takes longitude first, bearingBtwPoints latitude
 * first. All angles are in decimal degrees.
 */
using System;

namespace GenLib.Utils
{
    public static class Mapping
    {
        const double EarthRadiusKm = 6371.0088;

        /// <summary>
        /// Distance in kilometres between (lng1, lat1) and (lng2, lat2).
        /// </summary>
        public static double sphDistance(double lng1, double lat1, double lng2, double lat2)
        {
            double phi1 = ToRadians(lat1);
            double phi2 = ToRadians(lat2);
            double dPhi = ToRadians(lat2 - lat1);
            double dLambda = ToRadians(lng2 - lng1);

            double sinDPhi = Math.Sin(dPhi / 2);
            double sinDLambda = Math.Sin(dLambda / 2);
            double a = sinDPhi * sinDPhi + Math.Cos(phi1) * Math.Cos(phi2) * sinDLambda * sinDLambda;
            // Rounding can push a a hair past 1 for antipodal points.
            a = Math.Min(1.0, Math.Max(0.0, a));
            return 2 * EarthRadiusKm * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Initial bearing from (lat1, lng1) towards (lat2, lng2) in degrees clockwise from north,
        /// 0 up to (not including) 360. The same point twice gives 0.
        /// </summary>
        public static double bearingBtwPoints(double lat1, double lng1, double lat2, double lng2)
        {
            double phi1 = ToRadians(lat1);
            double phi2 = ToRadians(lat2);
            double dLambda = ToRadians(lng2 - lng1);

            double y = Math.Sin(dLambda) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLambda);
            if (x == 0 && y == 0) return 0;

            double bearing = Math.Atan2(y, x) * 180.0 / Math.PI;
            bearing = (bearing + 360.0) % 360.0;
            return bearing >= 360.0 ? 0 : bearing;
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
