/*
 * Holds the geometry and colours of a rounded frame that FrameRenderer draws and that buttons and
 * balloon windows are built on. The setters only store values, clamping TailSize and OutlineWidth,
 * and nothing is redrawn when they change.
 */
using System.Drawing;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Represent a rectangle-based frame..
	/// </summary>
	public class Frame
	{
		private bool m_visible = true;
		/// <summary>
		/// Defaults are 300 by 200 with corner radius 5, a shadow, transparent fill, a 2-pixel gray
		/// outline and padding 10 on every side.
		/// </summary>
		private Size m_size = new Size(300, 200);
		private Point m_location;
		/// <summary>
		/// Uses the same coordinates as Location; the renderer subtracts Location to find the tip
		/// inside the frame.
		/// </summary>
		private Point m_tailLocation;
		private bool m_hasTail;
		private float m_tailSize = 0.5F;
		private bool m_hasShadow = true;
		private int m_cornerRad = 5;
		private Color m_fillColor = Color.Transparent;
		private bool m_gradientFill;
		private Color m_fillColor2 = Color.Transparent;
		private Color m_outlineColor = Color.Gray;
		private int m_outlineWidth = 2;
		private Padding m_padding = new Padding(10, 10, 10, 10);

		/// <summary>
		/// Get or set the visibility of the frame. The frame will not be drawn if its visibility is set to false..
		/// </summary>
		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		/// <summary>
		/// Get or set the size of the frame.
		/// </summary>
		public Size Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		/// <summary>
		/// Get or set the location of the frame.
		/// </summary>
		public Point Location
		{
			get { return m_location; }
			set { m_location = value; }
		}

		/// <summary>
		/// Get or set the location of the triangle angle.
		/// </summary>
		public Point TailLocation
		{
			get { return m_tailLocation; }
			set { m_tailLocation = value; }
		}

		/// <summary>
		/// Get or set wheather this frame has a tail or no.
		/// </summary>
		public bool HasTail
		{
			get { return m_hasTail; }
			set { m_hasTail = value; }
		}

		public float TailSize
		{
			get { return m_tailSize; }
			set {
				// Keeps the tail's share of the shorter side between 0.1 and 0.9: 1.5 becomes 0.9
				// and 0.05 becomes 0.1.
				if (value < 0.1F)
					m_tailSize = 0.1F;
				else if (value > 0.9F)
					m_tailSize = 0.9F;
				else
					m_tailSize = value;
			}
		}

		/// <summary>
		/// Get or set wheather this frame has a shadow or no.
		/// </summary>
		public bool HasShadow
		{
			get { return m_hasShadow; }
			set { m_hasShadow = value; }
		}

		/// <summary>
		/// Get the rectangle to draw the content. This function will not take corner radius into concern.
		/// </summary>
		public Rectangle ContentRect
		{
			get
			{
				// Measured from the frame's top-left corner: the default 300 by 200 frame with
				// padding 10 gives (10,10,280,180). Padding wider than the size yields a negative
				// width.
				return new Rectangle(m_padding.Left, m_padding.Top, m_size.Width - m_padding.Right - m_padding.Left, m_size.Height - m_padding.Bottom - m_padding.Top);
			}
		}

		/// <summary>
		/// Get or set the corner radius of the frame.
		/// </summary>
		public int CornerRad
		{
			get { return m_cornerRad; }
			set { m_cornerRad = value; }
		}

		/// <summary>
		/// Get or set the fill color of this frame.
		/// </summary>
		public Color FillColor
		{
			get { return m_fillColor; }
			set { m_fillColor = value; }
		}

		/// <summary>
		/// Get or set wheather the frame use gradient fill mode or no.
		/// </summary>
		public bool GradientFill
		{
			get { return m_gradientFill; }
			set { m_gradientFill = value; }
		}

		/// <summary>
		/// Get or set the other fill color used for gradient fill..
		/// </summary>
		public Color FillColor2
		{
			get { return m_fillColor2; }
			set { m_fillColor2 = value; }
		}

		/// <summary>
		/// Get or set the outline color of the frame.
		/// </summary>
		public Color OutlineColor
		{
			get { return m_outlineColor; }
			set { m_outlineColor = value; }
		}

		/// <summary>
		/// Get or set the width of the outline.
		/// </summary>
		public int OutlineWidth
		{
			get { return m_outlineWidth; }
			set
			{
				// A negative value is stored as 0, so the outline pen is never given a negative
				// width.
				if (value < 0)
					m_outlineWidth = 0;
				else
					m_outlineWidth = value;
			}
		}

		/// <summary>
		/// Get or set the padding of the content.
		/// </summary>
		public Padding Padding
		{
			// Padding is a struct, so change it by assigning a whole new Padding. The compiler
			// rejects setting a field on the value this getter returns.
			get { return m_padding; }
			set { m_padding = value; }
		}
	}
}
