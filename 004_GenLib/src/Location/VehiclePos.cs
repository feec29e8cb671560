/*
 * The vehicle's position at an event: signed decimal degrees (south and west negative), the
 * direction of travel in degrees, whether that direction is still settling, and the GPS time.
 */
using System;

namespace GenLib.Location
{
    public class VehiclePos
    {
        public double Lat { get; set; }
        public double Long { get; set; }
        public double Direction { get; set; }
        public bool DirectionInFlux { get; set; } = true;
        public DateTime TimeUTC { get; set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6}, {1:F6}, heading {2:F0}", Lat, Long, Direction);
        }
    }
}
