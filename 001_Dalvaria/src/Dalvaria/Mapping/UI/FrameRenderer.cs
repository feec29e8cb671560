/*
 * Turns a Frame into a GraphicsPath and paints it. GetFramePath builds a rounded rectangle at the
 * origin, optionally merged with a triangular tail. The Draw overloads skip null or invisible
 * frames, then fill and outline that path after moving it to the frame's Location, and put the
 * caller's transform back at the end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using GenLib.Utils;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Represent a frame.
	/// </summary>
	public class FrameRenderer : IRenderable
	{
		private Frame m_frame;

		#region properties
		/// <summary>
		/// Get or set the frame associated with this renderer.
		/// </summary>
		public Frame Frame
		{
			get { return m_frame; }
			set { m_frame = value; }
		}
		#endregion

		#region constructors
		/// <summary>
		/// Initialize a new instance of FrameRenderer class.
		/// </summary>
		public FrameRenderer()
		{
		}

		/// <summary>
		/// Initialize a new instance of FrameRenderer class.
		/// </summary>
		public FrameRenderer(Frame frame)
		{
			m_frame = frame;
		}
		#endregion

		#region methods
		/// <summary>
		/// Draw this frame onto the specified PaintEventArgs.
		/// </summary>
		/// <param name="e"></param>
		public void Draw(PaintEventArgs e)
		{
			if (m_frame != null)
				Draw(e, m_frame);
		}

		/// <summary>
		/// Draw the specified frame onto the PaintEventArgs.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="obj"></param>
		public static void Draw(PaintEventArgs e, Frame obj)
		{
			if (obj == null || !obj.Visible)
				return;

			Draw(e.Graphics, obj);
		}

		/// <summary>
		/// Draw the specified frame onto the graphics object, with all transform matrix applied.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="obj"></param>
		public static void Draw(Graphics g, Frame obj)
		{
			if (obj == null || !obj.Visible)
				return;

			Matrix org = g.Transform;

			Brush b;
			Matrix m = new Matrix();
			GraphicsPath path = GetFramePath(obj);

			if (obj.HasShadow)
			{
				// The shadow is the same path filled with translucent black, shifted 5 pixels
				// right and down. It is drawn first so the frame covers all of it except the
				// offset edge.
				m.Translate(obj.Location.X+5, obj.Location.Y+5);
				g.Transform = m;

				b = new SolidBrush(Color.FromArgb(100, Color.Black));
				g.FillPath(b, path);
				b.Dispose();

				m.Reset();
			}

			if (obj.GradientFill)
			{
				b = new LinearGradientBrush(new Rectangle(0, 0, obj.Size.Width, obj.Size.Height), obj.FillColor, obj.FillColor2, 45F);
				((LinearGradientBrush)b).WrapMode = WrapMode.TileFlipXY;
			}
			else
			{
				b = new SolidBrush(obj.FillColor);
			}

			m.Translate(obj.Location.X, obj.Location.Y);
			g.Transform = m;

			g.FillPath(b, path);
			b.Dispose();

			using (Pen p = new Pen(obj.OutlineColor))
			{
				p.Width = obj.OutlineWidth;
				g.DrawPath(p, path);
			}

			g.Transform = org;
			org.Dispose();
			m.Dispose();
			path.Dispose();
		}
		#endregion

		#region functions
		/// <summary>
		/// Get a GraphicsPath of the specified Frame.
		/// </summary>
		/// <param name="obj">The Frame to get the GraphicsPath from.</param>
		/// <returns>A GraphicsPath instance that represent the frame.</returns>
		public static GraphicsPath GetFramePath(Frame obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			GraphicsPath path = new GraphicsPath();

			int r = obj.CornerRad;
			int w = obj.Size.Width;
			int h = obj.Size.Height;
			// Shrinks the radius when two corners would not fit. For a 30 by 20 frame with
			// CornerRad 15, 20 − 30 < 0, so r becomes 10.
			if (w - 2 * r < 0 || h - 2 * r < 0)
				r = Math.Min(w, h) / 2;

			// Each arc is drawn in an r by r box, and GDI+ joins every new line or arc to the
			// previous point of the open figure, so segment ends need not meet exactly. With r of
			// 0 the path is a plain rectangle.
			if (r > 0)
				path.AddArc(0, 0, r, r, 180, 90);
			path.AddLine(r, 0, w - 2 * r, 0);

			if (r > 0)
				path.AddArc(w - r, 0, r, r, 270, 90);
			path.AddLine(w, r, w, h - 2 * r);

			if (r > 0)
				path.AddArc(w - r, h - r, r, r, 0, 90);
			path.AddLine(w - 2 * r, h, r, h);

			if (r > 0)
				path.AddArc(0, h - r, r, r, 90, 90);
			path.AddLine(0, h - 2 * r, 0, r);

			path.CloseFigure();

			if (obj.HasTail)
				path = CombineWithTail(path, obj);

			return path;
		}

		/// <summary>
		/// Combine the specified frame with its tail for it to draw the path of the specified frame.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		private static GraphicsPath CombineWithTail(GraphicsPath path, Frame obj)
		{
			// The triangle's base half-width is half of TailSize times the shorter side. A 300 by
			// 200 frame with TailSize 0.5 gives 50, so the base is 100 long and passes through the
			// frame's centre.
			int w = 0;
			if (obj.Size.Width > obj.Size.Height)
				w = (int)(0.5 * obj.TailSize * obj.Size.Height);
			else
				w = (int)(0.5 * obj.TailSize * obj.Size.Width);
			Point v1 = obj.TailLocation;
			v1.Offset(-obj.Location.X, -obj.Location.Y);
			Point center = new Point(obj.Size.Width / 2, obj.Size.Height / 2);

			int dx = Math.Abs(v1.X - center.X);
			int dy = Math.Abs(v1.Y - center.Y);
			Point v2;
			Point v3;
			// A tip that lies further off vertically than horizontally gets a horizontal base,
			// otherwise a vertical one. For centre (150,100) and tip (150,−50), dx 0 < dy 150, so
			// the base runs from (100,100) to (200,100).
			if (dx < dy)
			{
				v2 = new Point(center.X - w, center.Y);
				v3 = new Point(center.X + w, center.Y);
			}
			else
			{
				v2 = new Point(center.X, center.Y - w);
				v3 = new Point(center.X, center.Y + w);
			}

			Polygon triangle = new Polygon();
			triangle.AddContour(new VertexList(new PointF[] { v1, v2, v3 }), false);

			// Flatten turns the corner arcs into straight segments before the outline is handed to
			// Polygon and merged with the triangle by a GPC_UNION clip.
			path.Flatten();

			Polygon frameRect = new Polygon(path);
			return frameRect.Clip(GpcOperation.GPC_UNION, triangle).ToGraphicsPath();
		}
		#endregion
	}
}
