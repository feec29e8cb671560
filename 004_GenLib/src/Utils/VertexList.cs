/*
 * One polygon contour: the corner points in order, closed implicitly from the last point back to
 * the first. Polygon.AddContour takes it.
 */
using System.Drawing;

namespace GenLib.Utils
{
    public class VertexList
    {
        /// <summary>
        /// The array is copied, so later changes to the caller's array do not reach the contour.
        /// A null array gives an empty contour.
        /// </summary>
        public VertexList(PointF[] vertices)
        {
            Vertices = vertices == null ? new PointF[0] : (PointF[])vertices.Clone();
        }

        internal PointF[] Vertices { get; }
    }
}
