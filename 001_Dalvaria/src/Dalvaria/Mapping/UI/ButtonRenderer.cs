/*
 * Paints a Button by drawing its frame first and then its image and text inside the frame's
 * content area. GetLayout measures the text and splits the content rectangle into text and image
 * rectangles relative to the content origin. EnsureFit scales the image to its share, and Draw
 * shifts the Graphics by padding plus location before DrawIcon and DrawText use those rectangles.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Used to render a button. 
	/// </summary>
	public class ButtonRenderer : IRenderable
	{
		private Button m_button;
		private FrameRenderer m_frameRenderer = new FrameRenderer();

		/// <summary>
		/// Initializes a new instance of ButtonRenderer.
		/// </summary>
		/// <param name="button"></param>
		public ButtonRenderer(Button button)
		{
			m_button = button;
		}

		#region Draw members
		/// <summary>
		/// Draw the button associated with this renderer.
		/// </summary>
		/// <param name="e"></param>
		public void Draw(PaintEventArgs e)
		{
			if (m_button != null)
				Draw(e, m_button);
		}

		/// <summary>
		/// Draw the specified button.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="obj"></param>
		public static void Draw(PaintEventArgs e, Button obj)
		{
			Draw(e.Graphics, obj);
		}

		/// <summary>
		/// Draw the specified button on the specified Graphics object.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="obj"></param>
		public static void Draw(Graphics g, Button obj)
		{
			FrameRenderer.Draw(g, obj.Frame);

			Matrix org = g.Transform;

			RectangleF textRect;
			RectangleF imageRect;
			GetLayout(g, obj, out textRect, out imageRect);

			Matrix m = new Matrix();
			// Moves the origin to the content area's top-left corner, matching the zero-based
			// rectangles from GetLayout.
			m.Translate(obj.Frame.Padding.Left + obj.Frame.Location.X, obj.Frame.Padding.Top + obj.Frame.Location.Y);
			g.Transform = m;

			DrawIcon(g, obj, imageRect);
			DrawText(g, obj, textRect);

			g.Transform = org;
		}
		#endregion

		#region static helper functions
		/// <summary>
		/// Get the string format of the specified button.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private static StringFormat GetTextFormat(Button obj)
		{
			StringFormat f = StringFormat.GenericDefault;
			f.Alignment = StringAlignment.Center;
			f.LineAlignment = StringAlignment.Center;
			return f;
		}

		/// <summary>
		/// Get the image and text rectangle of the specified button and its graphics object.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="obj"></param>
		/// <param name="textRect"></param>
		/// <param name="imageRect"></param>
		private static void GetLayout(Graphics g, Button obj, out RectangleF textRect, out RectangleF imageRect)
		{
			Rectangle content = obj.Frame.ContentRect;
			// The work area is the content rectangle moved to (0,0). With the default 300 by 200
			// frame and padding 10 it is 280 by 180.
			RectangleF work = (RectangleF)obj.Frame.ContentRect;
			work.X = 0;
			work.Y = 0;

			SizeF sz = new SizeF();

			// prepare the advanced text formatting information
			if (string.IsNullOrEmpty(obj.Text))
				textRect = new RectangleF();
			else
			{
				using (StringFormat format = GetTextFormat(obj))
				{
					// calulate the text size
					sz = g.MeasureString(obj.Text, obj.Font, content.Width, format);
					switch (obj.TextImageRelation)
					{
						// A 60 by 20 text in the 280 by 180 area goes centred at the bottom, at
						// (110,160), for ImageAboveText. For ImageBeforeText it goes at the right
						// edge, vertically centred, at (220,80).
						case TextImageRelation.ImageAboveText:
							textRect = new RectangleF(
								work.X + (work.Width - sz.Width) * 0.5F,
								(work.Y + work.Height - sz.Height),
								sz.Width,
								sz.Height
							);
								break;
						case TextImageRelation.ImageBeforeText:
							textRect = new RectangleF(
								work.X + work.Width - sz.Width,
								work.Y + (work.Height - sz.Height) * 0.5F,
								sz.Width,
								sz.Height
							);
							break;
						default:
							textRect = new RectangleF(
								work.X + (work.Width - sz.Width) * 0.5F,
								work.Y + (work.Height - sz.Height) * 0.5F,
								sz.Width,
								sz.Height
							);
							break;
					}

					// Text as tall as the work area or taller starts at y 16 and is cut to the
					// remaining height.
					if (sz.Height >= work.Height)
					{
						textRect.Y = 16;
						textRect.Height = work.Height - textRect.Y;
					}
				}
			}

			// if the image is not set
			if (obj.Image == null)
			{
				// Without an image, the text is centred along the axis the image would have
				// shared. For ImageAboveText, the 60 by 20 text moves to y 80.
				switch (obj.TextImageRelation)
				{
					case TextImageRelation.ImageAboveText:
						textRect.Y = (work.Height - sz.Height) * 0.5F;
						break;
					case TextImageRelation.ImageBeforeText:
						textRect.X = (work.Width - sz.Width) * 0.5F;
						break;
					default:
						textRect.X = (work.Width - sz.Width) * 0.5F;
						textRect.Y = (work.Height - sz.Height) * 0.5F;
						break;
				}
				// in this case, the image rect will be set to an empty one.
				imageRect = new RectangleF();
			}
			else
			{
				// The image gets the space the text leaves: 280 by 160 above a 20-high text, or
				// 220 by 180 beside a 60-wide one. EnsureFit then places the picture in that
				// space.
				imageRect = work;
				switch (obj.TextImageRelation)
				{
					case TextImageRelation.ImageAboveText:
						imageRect.Height -= textRect.Height;
						break;
					case TextImageRelation.ImageBeforeText:
						imageRect.Width -= textRect.Width;
						break;
				}

				imageRect = EnsureFit(new SizeF(obj.Image.Width, obj.Image.Height), new SizeF(imageRect.Width, imageRect.Height));
			}
		}
		/// <summary>
		/// Make the inner rect fit in the ouuter size.
		/// </summary>
		/// <param name="inner"></param>
		/// <param name="outter"></param>
		/// <returns></returns>
		private static RectangleF EnsureFit(SizeF inner, SizeF outter)
		{
			// An image that fits is centred at its own size: 64 by 64 in 280 by 160 gives
			// (108,48,64,64).
			RectangleF work = new RectangleF();
			if (inner.Width <= outter.Width && inner.Height <= outter.Height)
				work = new RectangleF(
					(outter.Width - inner.Width) * 0.5F,
					(outter.Height - inner.Height) * 0.5F,
					inner.Width, inner.Height
				);
			else
			{
				// A larger image is scaled to keep its aspect ratio and fill one side. For 400 by
				// 200 (ratio 2) in 280 by 160 (ratio 1.75), the width is the limit, giving a
				// height of 140 at (0,10).
				float ratio0 = inner.Width / inner.Height;
				float ratio1 = outter.Width / outter.Height;
				if (ratio0 <= ratio1)
				{
					float width = outter.Height * ratio0;
					work = new RectangleF(
						(outter.Width - width) * 0.5F, 0, 
						width, outter.Height
					);
				}
				else
				{
					float height = outter.Width / ratio0;
					work = new RectangleF(
						0, (outter.Height - height) * 0.5F,
						outter.Width, height
					);
				}
			}

			return work;
		}

		protected static void DrawText(Graphics g, Button obj, RectangleF rect)
		{
			using (StringFormat format = GetTextFormat(obj))
			using (SolidBrush b = new SolidBrush(obj.ForeColor))
				g.DrawString(obj.Text, obj.Font, b, rect, format);
		}

		protected static void DrawIcon(Graphics g, Button obj, RectangleF rect)
		{
			if (obj.Image == null)
				return;

			g.DrawImage(obj.Image, rect);
		}
		#endregion
	}
}
