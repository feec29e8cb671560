/*
 * A position in decimal degrees, passed by value to and from the mapping engine. It is a plain
 * struct of two doubles (latitude first), so its address can be handed to the engine and it keeps
 * a fixed 16-byte layout inside recorded GPS data. As a PointF, X is the longitude and Y the
 * latitude.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Cydelio
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct mvLatLongPos
    {
        public double nLat;
        public double nLong;

        public static readonly mvLatLongPos Empty = new mvLatLongPos();

        public mvLatLongPos(double nLat, double nLong)
        {
            this.nLat = nLat;
            this.nLong = nLong;
        }

        public static bool operator ==(mvLatLongPos a, mvLatLongPos b)
        {
            return a.nLat == b.nLat && a.nLong == b.nLong;
        }

        public static bool operator !=(mvLatLongPos a, mvLatLongPos b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is mvLatLongPos && this == (mvLatLongPos)obj;
        }

        public override int GetHashCode()
        {
            return nLat.GetHashCode() ^ (nLong.GetHashCode() * 31);
        }

        public static explicit operator PointF(mvLatLongPos pos)
        {
            return new PointF((float)pos.nLong, (float)pos.nLat);
        }

        public static mvLatLongPos FromPointF(PointF p)
        {
            return new mvLatLongPos(p.Y, p.X);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.000000}, {1:0.000000})", nLat, nLong);
        }
    }

    /// <summary>
    /// A pixel position in the engine's map buffer.
    /// </summary>
    public struct mvScreenPos
    {
        public int nX;
        public int nY;
    }
}
