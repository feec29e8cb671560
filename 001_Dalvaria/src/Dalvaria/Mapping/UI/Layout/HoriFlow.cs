/*
 * Lays child boxes out left to right in one row, with Gap between neighbours and every child's top
 * on actualRect.Y. The preferred size sums the child widths and gaps and takes the tallest child
 * height. Before that, each child is shrunk with Box.EnsureFit when it exceeds the limit. DoLayout
 * recomputes these sizes and, when the row is too wide, scales every child and gap by one common
 * factor. The box's own stored size plays no part.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Dalvaria.Mapping.UI.Layout
{
	class HoriFlow : Box
	{
		List<IBox> m_children = new List<IBox>();

		public HoriFlow(float w, float h)
			: base(w, h)
		{
		}

		public HoriFlow(SizeF size)
			: base(size)
		{
		}

		public List<IBox> Children
		{
			get { return m_children; }
		}

		float m_gap;

		public float Gap
		{
			get { return m_gap; }
			set { m_gap = value; }
		}

		public override SizeF GetPreferSize(SizeF max)
		{
			float width = 0;
			float height = 0;

			foreach (IBox box in m_children)
			{
				SizeF size = box.GetPreferSize(max);

				if (size.Width > max.Width || size.Height > max.Height)
				{
					RectangleF fit = Box.EnsureFit(size, max);

					size = new SizeF(fit.Width, fit.Height);
				}

				if (size.Height > height)
					height = size.Height;

				width += size.Width + Gap;
			}

			// Removes the gap added after the last child. With no children the width is -Gap,
			// which is clamped to 0 for a positive gap.
			width -= Gap;
			if (width < 0)
				width = 0;

			return new SizeF(width, height);
		}

		public override void DoLayout(RectangleF actualRect)
		{
			float width = actualRect.Width;
			float height = actualRect.Height;

			SizeF maxSize = new SizeF(width, height);

			SizeF preSize = GetPreferSize(maxSize);

			RectangleF fit = new RectangleF(0, 0, preSize.Width, preSize.Height);

			// Only width can overflow here: each child height was already clamped to
			// maxSize.Height, so the tallest child fits.
			if (preSize.Width > maxSize.Width)
			{
				fit = Box.EnsureFit(preSize, maxSize);
			}

			// Example: a preferred size of 300x50 in 150x100 gives fit width 150, so scale = 0.5,
			// and every child and gap is halved. A zero-width row keeps scale 1, which avoids
			// dividing by zero.
			float scale = preSize.Width > 0 ? fit.Width / preSize.Width : 1;

			base.DoLayout(actualRect);

			float x = actualRect.X;

			foreach (IBox box in m_children)
			{
				SizeF size = box.GetPreferSize(maxSize);

				if (size.Width > maxSize.Width || size.Height > maxSize.Height)
				{
					RectangleF childFit = Box.EnsureFit(size, maxSize);

					size = new SizeF(childFit.Width, childFit.Height);
				}

				size = new SizeF(size.Width * scale, size.Height * scale);

				box.DoLayout(new RectangleF(x, actualRect.Y, size.Width, size.Height));

				x += size.Width + Gap * scale;
			}
		}
	}
}
