/*
 * Draws a map control's place marks: every shadow first, then every icon with its overlay and
 * text, each at its mark's location in the control's current view. Hidden marks are skipped.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Dalvaria.Mapping
{
    /// <summary>
    /// Paints place marks on a paint event's graphics, turning each mark's lat/long into a pixel
    /// with the map's LatLongToGDI. The list-wide Draw uses two passes so no shadow can land on
    /// another mark's icon; the single-mark Draw does both steps for one mark only. The renderer
    /// keeps a reference to the caller's list, so marks added or removed later show on the next
    /// paint.
    /// </summary>
    public class PlaceMarkRenderer : IRenderable
    {
        Mapping m_map;
        List<PlaceMark> m_marks;

        public PlaceMarkRenderer(Mapping map, List<PlaceMark> marks)
        {
            m_map = map;
            m_marks = marks;
        }

        public void Draw(PaintEventArgs e)
        {
            foreach (PlaceMark pm in m_marks)
            {
                DrawShadow(e, pm);
            }
            foreach (PlaceMark pm in m_marks)
            {
                DrawIcon(e, pm);
            }
        }

        public void Draw(PaintEventArgs e, PlaceMark pm)
        {
            DrawShadow(e, pm);
            DrawIcon(e, pm);
        }

        public void DrawShadow(PaintEventArgs e, PlaceMark pm)
        {
            if (!pm.Visible || pm.ShadowIcon == null)
                return;
            PointF p = m_map.LatLongToGDI(pm.Location);
            // Subtracting the offset puts that shadow pixel on the location: an offset of (5,20)
            // at pixel (100,100) puts the top-left corner at (95,80).
            e.Graphics.DrawImage(pm.ShadowIcon, p.X - pm.ShadowOffset.X, p.Y - pm.ShadowOffset.Y, pm.ShadowIcon.Width, pm.ShadowIcon.Height);
        }

        public void DrawIcon(PaintEventArgs e, PlaceMark pm)
        {
            if (!pm.Visible || pm.Icon == null)
                return;
            PointF p = m_map.LatLongToGDI(pm.Location);
            // This rectangle also places the overlay's top-left corner and bounds the centred
            // text.
            RectangleF rect = new RectangleF(p.X - pm.IconOffset.X, p.Y - pm.IconOffset.Y, pm.Icon.Width, pm.Icon.Height);
            e.Graphics.DrawImage(pm.Icon, rect);
            if (pm.OverlayIcon != null)
            {
                // The overlay keeps its own size rather than being stretched to the icon's.
                e.Graphics.DrawImage(pm.OverlayIcon, rect.X, rect.Y, pm.OverlayIcon.Width, pm.OverlayIcon.Height);
            }
            if (!string.IsNullOrEmpty(pm.IconText))
            {
                // A new font, brush and format are made and disposed for each mark that has text.
                using (StringFormat sf = new StringFormat())
                using (Font font = new Font("Arial", 9, FontStyle.Bold))
                using (SolidBrush br = new SolidBrush(pm.IconTextColor))
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    e.Graphics.DrawString(pm.IconText, font, br, rect, sf);
                }
            }
        }
    }
}
