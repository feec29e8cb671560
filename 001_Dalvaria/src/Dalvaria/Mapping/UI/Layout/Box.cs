/*
 * Fixed-size leaf box for layout. It reports its stored size as its preferred size whatever limit
 * it is offered, and it records the rectangle that DoLayout hands it. The static EnsureFit helper
 * centres one size inside another and shrinks it, keeping its aspect ratio, when it does not fit.
 */
using System.Drawing;

namespace Dalvaria.Mapping.UI.Layout
{
	class Box: IBox
	{
		SizeF m_size;
		RectangleF m_rect;

		public Box(float w, float h)
		{
			m_size = new SizeF(w, h);
		}

		public Box(SizeF size)
		{
			m_size = size;
		}

		public SizeF RealSize
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}

		public virtual SizeF GetPreferSize(SizeF max)
		{
			return m_size;
		}

		public virtual void DoLayout(RectangleF actualRect)
		{
			m_rect = actualRect;
		}

		public RectangleF Rect
		{
			get { return m_rect; }
		}

		/// <summary>
		/// The returned rectangle is relative to the outer area's top-left corner. Example: inner
		/// 200x100 in outer 100x100 gives ri=2 and ro=1, so the else branch runs: t=100/2=50, and
		/// the result is (0,25,100,50).
		/// </summary>
		public static RectangleF EnsureFit(SizeF inner, SizeF outter)
		{
			RectangleF rc = new RectangleF();

			// An inner size that already fits is centred at its natural size and never scaled up.
			if (inner.Width <= outter.Width && inner.Height <= outter.Height)
			{
				rc = new RectangleF((outter.Width - inner.Width) * .5f,
					(outter.Height - inner.Height) * .5f,
					inner.Width,
					inner.Height);
				return rc;
			}
			else
			{
				float ri = inner.Width / inner.Height;

				float ro = outter.Width / outter.Height;

				if (ri <= ro)
				{
					float t = outter.Height * ri;

					rc = new RectangleF((outter.Width - t) * .5f,
						0,
						t,
						outter.Height);
				}
				else
				{
					float t = outter.Width / ri;

					rc = new RectangleF(0,
						(outter.Height - t) * .5f,
						outter.Width,
						t);
				}
			}

			return rc;
		}
	}
}
