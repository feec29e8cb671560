/*
 * A set of contours (outer edges and holes) that can be clipped against another set
 * (difference, intersection, exclusive or, union) and turned back into a GraphicsPath. The
 * clipping is done by Clipper2 with the even-odd rule, as the GPC library did: where contours
 * overlap inside one polygon, a point counts as inside when an odd number of contours surround it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Clipper2Lib;

namespace GenLib.Utils
{
    public class Polygon
    {
        /// <summary>
        /// Decimal places kept by the clipper; coordinates are rounded to this many.
        /// </summary>
        const int Precision = 3;

        readonly List<PointF[]> m_contours = new List<PointF[]>();

        public Polygon()
        {
        }

        /// <summary>
        /// Each figure of the path becomes one contour. Curves are flattened
        /// on a copy, so the caller's path is left as it is.
        /// </summary>
        public Polygon(GraphicsPath path)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (path.PointCount == 0) return;

            using (var flat = (GraphicsPath)path.Clone())
            {
                flat.Flatten();
                PointF[] points = flat.PathPoints;
                byte[] types = flat.PathTypes;
                var figure = new List<PointF>();
                for (int i = 0; i < points.Length; i++)
                {
                    if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start && figure.Count > 0)
                    {
                        AddFigure(figure);
                        figure = new List<PointF>();
                    }
                    figure.Add(points[i]);
                }
                AddFigure(figure);
            }
        }

        void AddFigure(List<PointF> figure)
        {
            // Fewer than three points enclose nothing.
            if (figure.Count < 3) return;
            m_contours.Add(figure.ToArray());
        }

        /// <summary>
        /// As in GPC, the hole flag does not steer the clipping: the even-odd rule already makes a
        /// contour lying inside another one a hole.
        /// </summary>
        public void AddContour(VertexList contour, bool hole)
        {
            if (contour == null) throw new ArgumentNullException("contour");
            m_contours.Add((PointF[])contour.Vertices.Clone());
        }

        /// <summary>
        /// Returns a new polygon: this one as the subject, clip as the clip polygon. Neither is
        /// changed. Holes in the result are wound opposite to the outer contours.
        /// </summary>
        public Polygon Clip(GpcOperation operation, Polygon clip)
        {
            if (clip == null) throw new ArgumentNullException("clip");

            PathsD solution = Clipper.BooleanOp(ToClipType(operation), ToPaths(), clip.ToPaths(), FillRule.EvenOdd, Precision);

            var result = new Polygon();
            foreach (PathD path in solution)
            {
                if (path.Count < 3) continue;
                var vertices = new PointF[path.Count];
                for (int i = 0; i < path.Count; i++)
                {
                    vertices[i] = new PointF((float)path[i].x, (float)path[i].y);
                }
                result.m_contours.Add(vertices);
            }
            return result;
        }

        /// <summary>
        /// One closed figure per contour, filled with the alternate (even-odd) rule so that holes
        /// stay empty.
        /// </summary>
        public GraphicsPath ToGraphicsPath()
        {
            var path = new GraphicsPath(FillMode.Alternate);
            foreach (PointF[] contour in m_contours)
            {
                if (contour.Length < 2) continue;
                path.AddPolygon(contour);
            }
            return path;
        }

        PathsD ToPaths()
        {
            var paths = new PathsD(m_contours.Count);
            foreach (PointF[] contour in m_contours)
            {
                var path = new PathD(contour.Length);
                foreach (PointF p in contour)
                {
                    path.Add(new PointD(p.X, p.Y));
                }
                paths.Add(path);
            }
            return paths;
        }

        static ClipType ToClipType(GpcOperation operation)
        {
            switch (operation)
            {
                case GpcOperation.Difference: return ClipType.Difference;
                case GpcOperation.Intersection: return ClipType.Intersection;
                case GpcOperation.XOr: return ClipType.Xor;
                case GpcOperation.Union: return ClipType.Union;
                default: throw new ArgumentOutOfRangeException("operation");
            }
        }
    }
}
