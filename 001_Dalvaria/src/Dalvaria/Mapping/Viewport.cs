/*
 * The part of the map a control shows: its pixel size, the lat/long at its centre, the zoom level
 * (metres a pixel; smaller is closer) and the map's rotation (NorthDirection, degrees clockwise).
 * Converts between pixels and lat/long with the same flat projection the engine draws with, whose
 * scale Calibrate measures from the engine after each frame. Changed is raised whenever the view
 * moves, SizeChanged when the size changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Cydelio;

namespace Dalvaria.Mapping
{
    public class Viewport
    {
        const double MetresPerDegree = 111319.49;

        Size m_size;
        mvLatLongPos m_center;
        double m_zoomLevel;
        float m_northDirection;
        /// <summary>
        /// Engine pixels per (metres / zoom level), measured by Calibrate.
        /// </summary>
        double m_scale = 1.0;

        public event EventHandler Changed;
        public event EventHandler SizeChanged;

        public Viewport(Size size, mvLatLongPos center, double zoomLevel, float northDirection)
        {
            m_size = size;
            m_center = center;
            m_zoomLevel = zoomLevel;
            m_northDirection = northDirection;
        }

        public Viewport(Viewport other)
            : this(other.m_size, other.m_center, other.m_zoomLevel, other.m_northDirection)
        {
            m_scale = other.m_scale;
        }

        public Viewport Clone()
        {
            return new Viewport(this);
        }

        public Size Size
        {
            get { return m_size; }
            set
            {
                if (m_size == value)
                    return;
                m_size = value;
                SizeChanged?.Invoke(this, EventArgs.Empty);
                OnChanged();
            }
        }

        public mvLatLongPos Center
        {
            get { return m_center; }
            set
            {
                if (m_center == value)
                    return;
                m_center = value;
                OnChanged();
            }
        }

        public double ZoomLevel
        {
            get { return m_zoomLevel; }
            set
            {
                if (m_zoomLevel == value)
                    return;
                m_zoomLevel = value;
                OnChanged();
            }
        }

        public float NorthDirection
        {
            get { return m_northDirection; }
            set
            {
                if (m_northDirection == value)
                    return;
                m_northDirection = value;
                OnChanged();
            }
        }

        void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        double PixelsPerMetre
        {
            get { return m_scale / m_zoomLevel; }
        }

        public PointF LatLongToPix(mvLatLongPos pos)
        {
            double ex = (pos.nLong - m_center.nLong) * Math.Cos(m_center.nLat * Math.PI / 180) * MetresPerDegree * PixelsPerMetre;
            double ny = -(pos.nLat - m_center.nLat) * MetresPerDegree * PixelsPerMetre;
            double a = m_northDirection * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            return new PointF((float)(m_size.Width * 0.5 + ex * c - ny * s), (float)(m_size.Height * 0.5 + ex * s + ny * c));
        }

        public mvLatLongPos PixToLatLong(float x, float y)
        {
            double dx = x - m_size.Width * 0.5, dy = y - m_size.Height * 0.5;
            double a = m_northDirection * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            double ex = dx * c + dy * s, ny = -dx * s + dy * c;
            return new mvLatLongPos(
                m_center.nLat - ny / PixelsPerMetre / MetresPerDegree,
                m_center.nLong + ex / PixelsPerMetre / MetresPerDegree / Math.Cos(m_center.nLat * Math.PI / 180));
        }

        /// <summary>
        /// Moves the centre so that pos shows at pixel p.
        /// </summary>
        public void MoveLocationTo(mvLatLongPos pos, PointF p)
        {
            PointF now = LatLongToPix(pos);
            mvLatLongPos c = PixToLatLong(m_size.Width * 0.5f + now.X - p.X, m_size.Height * 0.5f + now.Y - p.Y);
            Center = c;
        }

        /// <summary>
        /// Turns the map to the given north direction about pivot, which stays where it shows.
        /// </summary>
        public void RotateAt(mvLatLongPos pivot, float degree)
        {
            PointF p = LatLongToPix(pivot);
            m_northDirection = degree;
            MoveLocationTo(pivot, p);
            OnChanged();
        }

        public bool IsInsideBoundingBox(mvLatLongPos pos)
        {
            mvLatLongPos[] corners = {
                PixToLatLong(0, 0), PixToLatLong(m_size.Width, 0),
                PixToLatLong(0, m_size.Height), PixToLatLong(m_size.Width, m_size.Height) };
            double minLat = double.MaxValue, maxLat = double.MinValue, minLong = double.MaxValue, maxLong = double.MinValue;
            foreach (mvLatLongPos c in corners)
            {
                minLat = Math.Min(minLat, c.nLat); maxLat = Math.Max(maxLat, c.nLat);
                minLong = Math.Min(minLong, c.nLong); maxLong = Math.Max(maxLong, c.nLong);
            }
            return pos.nLat >= minLat && pos.nLat <= maxLat && pos.nLong >= minLong && pos.nLong <= maxLong;
        }

        public bool IsSame(Viewport other)
        {
            return other != null && m_size == other.m_size && m_center == other.m_center &&
                m_zoomLevel == other.m_zoomLevel && m_northDirection == other.m_northDirection;
        }

        /// <summary>
        /// Measures the engine's scale from its last frame (drawn for this view into a buffer of
        /// bufferSize centred on it) and takes it when it differs by more than 1%.
        /// </summary>
        public void Calibrate(mvMap map, Size bufferSize)
        {
            const float Offset = 1000;
            double a = m_northDirection * Math.PI / 180;
            mvLatLongPos pos = PixToLatLong(m_size.Width * 0.5f + (float)(Offset * Math.Cos(a)), m_size.Height * 0.5f + (float)(Offset * Math.Sin(a)));
            mvScreenPos sp = map.LatLongToGDI(pos);
            double dx = sp.nX - bufferSize.Width * 0.5, dy = sp.nY - bufferSize.Height * 0.5;
            double measured = Math.Sqrt(dx * dx + dy * dy) / Offset;
            if (measured > 0 && Math.Abs(measured - 1) > 0.01)
            {
                m_scale *= measured;
                OnChanged();
            }
        }

        /// <summary>
        /// The transform from pixels of view "from" to pixels of view "to" showing the same places.
        /// </summary>
        public static Matrix GetTransformBetween(Viewport from, Viewport to)
        {
            float w = from.m_size.Width > 0 ? from.m_size.Width : 100, h = from.m_size.Height > 0 ? from.m_size.Height : 100;
            PointF p0 = to.LatLongToPix(from.PixToLatLong(0, 0));
            PointF px = to.LatLongToPix(from.PixToLatLong(w, 0));
            PointF py = to.LatLongToPix(from.PixToLatLong(0, h));
            return new Matrix((px.X - p0.X) / w, (px.Y - p0.Y) / w, (py.X - p0.X) / h, (py.Y - p0.Y) / h, p0.X, p0.Y);
        }

        /// <summary>
        /// Centres the view on the rectangle and zooms so all of it shows (unrotated).
        /// </summary>
        public void ZoomToFit(mvLatLongPos topLeft, mvLatLongPos bottomRight)
        {
            double midLat = (topLeft.nLat + bottomRight.nLat) * 0.5;
            double w = Math.Abs(bottomRight.nLong - topLeft.nLong) * Math.Cos(midLat * Math.PI / 180) * MetresPerDegree;
            double h = Math.Abs(topLeft.nLat - bottomRight.nLat) * MetresPerDegree;
            m_center = new mvLatLongPos(midLat, (topLeft.nLong + bottomRight.nLong) * 0.5);
            if (m_size.Width > 0 && m_size.Height > 0 && (w > 0 || h > 0))
                m_zoomLevel = Math.Max(w / m_size.Width, h / m_size.Height) * m_scale;
            OnChanged();
        }
    }
}
