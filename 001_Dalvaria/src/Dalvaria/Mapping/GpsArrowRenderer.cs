/*
 * Draws the vehicle marker on each paint: an arrow image turned by heading plus map rotation, and
 * a small red dot at the raw GPS position. A calibrated position, when set, moves and turns the
 * arrow while the dot stays at the raw fix, so both appear together. Nothing is drawn when Visible
 * is false or when the raw position lies outside the viewport's bounding box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Cydelio;
using Dalvaria.Mapping.Properties;
using GenLib.Utils;

namespace Dalvaria.Mapping
{
    /// <summary>
    /// A gps arrow implementation for Dalvaria MCM project.
    /// Note: Only for display of GPS position. 
    /// </summary>
    public class GpsArrowRenderer : IRenderable
    {
        public bool Visible = true;

        private Image m_arrow;
        private PointF m_arrowCenter;

        private Mapping m_map = null;
        private mvGPSPos m_pos = new mvGPSPos();
        private mvGPSPos? m_calibratedPos = null;

        public GpsArrowRenderer(Mapping map)
            : base()
        {
            if (map == null)
                throw new ArgumentNullException("map");

            m_map = map;
            m_arrow = Resources.GpsArrow;
            // Pivot for placement and rotation: horizontally centred (integer division, so odd
            // widths round down) and 8 pixels below the top edge.
            m_arrowCenter = new PointF(m_arrow.Width / 2, 8);
        }

        public mvGPSPos GpsPos
        {
            get
            {
                return m_pos;
            }
            set
            {
                // Empty fixes are ignored, so the marker keeps its last known position.
                if (value.oPt == mvLatLongPos.Empty)
                    return;

                m_pos = value;
            }
        }

        public mvGPSPos? CalibratedPos
        {
            get
            {
                return m_calibratedPos;
            }
            set
            {
                m_calibratedPos = value;
            }
        }
        
        public void Draw(PaintEventArgs e)
        {
            if (!Visible)
                return;

            // The check uses the raw fix even when the calibrated position is drawn.
            if (!m_map.Viewport.IsInsideBoundingBox(m_pos.oPt))
                return;
            
            if (m_calibratedPos != null)
                DrawArrow(e.Graphics, m_calibratedPos.Value.oPt, m_calibratedPos.Value.nHeading);
            else
                DrawArrow(e.Graphics, m_pos.oPt, m_pos.nHeading);

            PointF loc = m_map.LatLongToGDI(m_pos.oPt);
            int size = 3; // circle radius
            e.Graphics.FillEllipse(Brushes.Red, loc.X - size, loc.Y - size, size * 2, size * 2);
        }
        
        private void DrawArrow(Graphics g, mvLatLongPos pos, float dir)
        {
            // Restored at the end so drawing done after the arrow is not rotated.
            Matrix savedTransform = g.Transform;

            PointF loc = m_map.LatLongToGDI(pos);
            float angle = dir + m_map.Rotation;

            Matrix transform = new Matrix();
            // Matrix calls prepend by default, so image points are first rotated about the pivot
            // and then shifted so the pivot lands on loc.
            transform.Translate(loc.X - m_arrowCenter.X, loc.Y - m_arrowCenter.Y);
            transform.RotateAt(angle, m_arrowCenter);
            g.Transform = transform;
            g.DrawImage(m_arrow, Point.Empty);

            g.Transform = savedTransform;
            transform.Dispose();
            savedTransform.Dispose();
        }
    }
}
