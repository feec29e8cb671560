/*
 * Unit conversions for the GPS types. "Fractional" degrees are NMEA's degrees and decimal minutes
 * as one number (ddmm.mmmm, 3745.5 = 37 degrees 45.5 minutes); "decimal" degrees are plain
 * degrees (37.7583).
 */
using System;

namespace OpenNETCF.IO.Serial.GPS
{
	public class Misc
	{
		public static decimal KnotsToMph(decimal knots)
		{
			return knots * 1.150779m;
		}

		public static decimal KnotsToKph(decimal knots)
		{
			return knots * 1.852m;
		}

		/// <summary>
		/// 3745.5 gives "37°45'30.0\"".
		/// </summary>
		public static string DecimalToSexagesimal(decimal fractional)
		{
			decimal abs = Math.Abs(fractional);
			int degrees = (int)(abs / 100);
			decimal minutes = abs - degrees * 100;
			int wholeMinutes = (int)minutes;
			decimal seconds = (minutes - wholeMinutes) * 60;
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}°{2:00}'{3:00.0}\"",
				fractional < 0 ? "-" : "", degrees, wholeMinutes, seconds);
		}

		public static decimal FractionalToDecimalDegrees(decimal fractional)
		{
			decimal abs = Math.Abs(fractional);
			decimal degrees = Math.Truncate(abs / 100);
			decimal result = degrees + (abs - degrees * 100) / 60;
			return fractional < 0 ? -result : result;
		}

		public static decimal DecimalToFractionalDegrees(decimal degrees)
		{
			decimal abs = Math.Abs(degrees);
			decimal whole = Math.Truncate(abs);
			decimal result = whole * 100 + (abs - whole) * 60;
			return degrees < 0 ? -result : result;
		}
	}
}
