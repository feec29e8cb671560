/*
 * Paints a compass whose dial and cardinal letters turn by the negative of Bearing while the
 * needle keeps pointing up. Draw paints the dial, then the enabled letters, then the needle, all
 * sized by GetMatrix to 80 percent of the control around its centre. Setting Bearing raises
 * BearingChanged and invalidates the control. RotateTo either sets the bearing at once or steps it
 * with a timer in 20 equal increments.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Represent a compass.
	/// </summary>
	public class Compass : Control, IRenderable
	{
		#region variables
		private float m_bearing;

		private Image m_CompassImage;
		private Image m_NeedleImage;

		private Image m_LetterImageN;
		private Image m_LetterImageS;
		private Image m_LetterImageE;
		private Image m_LetterImageW;

		private bool m_ShowNeedle = true;
		private bool m_showLetterN = true;
		private bool m_showLetterE = true;
		private bool m_showLetterW = true;
		private bool m_showLetterS = true;
		#endregion

		#region components
		private System.ComponentModel.IContainer components;
		private bool m_drawOnParent;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of Compass class.
		/// </summary>
		public Compass()
		{
			// 该调用是 Windows.Forms 窗体设计器所必需的。
			this.DoubleBuffered = true;
			InitializeComponent();
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		protected override void SetClientSizeCore(int x, int y)
		{
			// Any client size requested through this override becomes 10 by 10.
			x = 10;
			y = 10;
			base.SetClientSizeCore(x, y);
		}
		#endregion

		#region properties
		[Description("The image the compass")]
		public Image CompassImage
		{
			get { return m_CompassImage; }
			set { m_CompassImage = value; Invalidate(); }
		}

		[Description("The image of the needle.")]
		public Image NeedleImage
		{
			get { return m_NeedleImage; }
			set { m_NeedleImage = value; Invalidate(); }
		}

		[Description("Wheather to show the needle."), DefaultValue(true)]
		public bool ShowNeedle
		{
			get { return m_ShowNeedle; }
			set { m_ShowNeedle = value; Invalidate(); }
		}

		[Description("The image for the North cardinal point indicator (normally an 'N' letter)")]
		public Image LetterImageN
		{
			get { return m_LetterImageN; }
			set { m_LetterImageN = value; Invalidate(); }
		}

		[Description("The image for the South cardinal point indicator (normally an 'S' letter)")]
		public Image LetterImageS
		{
			get { return m_LetterImageS; }
			set { m_LetterImageS = value; Invalidate(); }
		}

		[Description("The image for the East cardinal point indicator (normally an 'E' letter)")]
		public Image LetterImageE
		{
			get { return m_LetterImageE; }
			set { m_LetterImageE = value; Invalidate(); }
		}

		[Description("The image for the West cardinal point indicator (normally a 'W' letter)")]
		public Image LetterImageW
		{
			get { return m_LetterImageW; }
			set { m_LetterImageW = value; Invalidate(); }
		}

		[Description("Wheather to show the letter 'N'."), DefaultValue(true)]
		public bool ShowLetterN
		{
			get { return m_showLetterN; }
			set { m_showLetterN = value; Invalidate(); }
		}

		[Description("Wheather to show the letter 'E'."), DefaultValue(true)]
		public bool ShowLetterE
		{
			get { return m_showLetterE; }
			set { m_showLetterE = value; Invalidate(); }
		}

		[Description("Wheather to show the letter 'W'."), DefaultValue(true)]
		public bool ShowLetterW
		{
			get { return m_showLetterW; }
			set { m_showLetterW = value; Invalidate(); }
		}

		[Description("Wheather to show the letter 'S'."), DefaultValue(true)]
		public bool ShowLetterS
		{
			get { return m_showLetterS; }
			set { m_showLetterS = value; Invalidate(); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool DrawOnParent
		{
			get { return m_drawOnParent; }
			set { m_drawOnParent = value; }
		}
		#endregion

		#region properties
		[Description("Get or set the current bearing of the neadle")]
		public float Bearing
		{
			get { return m_bearing; }
			set
			{
				if (m_bearing == value)
					return;
				// Only values outside ±360 are reduced, and % keeps the sign: 725 becomes 5 and
				// −370 becomes −10, while 300 and −90 are stored unchanged.
				if (value < -360 || value > 360)
					value %= 360;
				// Checked again because the reduced value may equal the current one, in which case
				// no event is raised.
				if (m_bearing == value)
					return;

				m_bearing = value;
				if (BearingChanged != null)
					BearingChanged(this, null);
				Invalidate();
			}
		}
		
		public event EventHandler BearingChanged;
		#endregion

		#region Bearing-rotating
		public void RotateTo(float bearing, bool smoothly)
		{
			if (!smoothly)
			{
				this.Bearing = bearing;
				return;
			}

			// The timer is created without a schedule. Change(-1,-1) halts any running animation
			// before the new target is set up.
			if (m_timer == null)
				m_timer = new System.Threading.Timer(new TimerCallback(TimerCallback));

			m_timer.Change(-1, -1);
			if (bearing < -360 || bearing > 360)
				bearing %= 360;

			// Moves the target by whole turns to within 180 of the current bearing, so the shorter
			// way round is taken. From 350 to 10, 10 − 350 = −340, so the target becomes 370 and
			// each of the 20 steps adds 1.
			while (bearing - m_bearing > 180)
				bearing -= 360;
			while (bearing - m_bearing < -180)
				bearing += 360;

			m_targetbearing = bearing;
			m_delta = (m_targetbearing - m_bearing) / m_segment;
			m_count = 0;

			m_timer.Change(0, 5);
		}

		private System.Threading.Timer m_timer;
		private float m_targetbearing;
		private float m_delta;
		private float m_segment = 20;
		private int m_count = 0;
		private void TimerCallback(object o)
		{
			// A tick already in flight when the compass was disposed finds its timer gone.
			if (IsDisposed)
				return;
			if (InvokeRequired)
			{
				try
				{
					BeginInvoke(new TimerCallback(TimerCallback), o);
				}
				catch (InvalidOperationException)
				{
				}
				return;
			}

			if (m_count == m_segment)
			{
				m_timer.Change(-1, -1);
				return;
			}

			m_count++;
			// Each value is computed from the target rather than by adding delta, so the 20th step
			// lands exactly on it. In the 350 to 370 example the values run 351 to 360, then 361
			// is stored as 1, up to 370 stored as 10. The next tick stops the timer.
			this.Bearing = m_targetbearing - m_delta * (m_segment - m_count);
		}
		#endregion

		#region Draw members
		public void Draw(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Matrix org = g.Transform;

			// Replaces the Graphics transform with a shift to Location, so the control's own
			// coordinates land at its place on the parent. The original transform is restored at
			// the end.
			if (m_drawOnParent)
			{
				Matrix m = new Matrix();
				m.Translate(Location.X, Location.Y);
				g.Transform = m;
			}

			DrawCompass(g);

			if (m_showLetterN)
				DrawLetter(g, m_LetterImageN, "N", 0);
			if (m_showLetterE)
				DrawLetter(g, m_LetterImageE, "E", 90);
			if (m_showLetterS)
				DrawLetter(g, m_LetterImageS, "S", 180);
			if (m_showLetterW)
				DrawLetter(g, m_LetterImageW, "W", 270);

			DrawNeedle(g);

			g.Transform = org;
		}
		#endregion

		#region overrides
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			Draw(pe);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			Invalidate();
		}
		#endregion

		#region helpers
		private int m_ArrowImagePercentage = 80;

		/// <summary>
		/// Maps dial coordinates centred on the origin into the control. Points are rotated by
		/// angle, scaled so the dial image fills 80 percent of the control, then moved to the
		/// centre. Without an image both base sizes are 80 percent of the height, so a 100 by 100
		/// control gives scale 1. A 200 by 200 image in that control gives scale 0.4.
		/// </summary>
		private Matrix GetMatrix(Matrix orig, float angle)
		{
			float w = this.Width * m_ArrowImagePercentage / 100.0f;
			float h = this.Height * m_ArrowImagePercentage / 100.0f;

			float w2 = h;
			float h2 = h;
			if (CompassImage != null)
			{
				w2 = CompassImage.Width;
				h2 = CompassImage.Height;
			}

			Matrix m = orig.Clone();
			m.Translate(this.Width * 0.5f, this.Height * 0.5f);
			m.Scale(w / w2, h / h2);
			m.Rotate(angle);

			return m;
		}

		private void DrawNeedle(Graphics g)
		{
			if (!m_ShowNeedle)
				return;

			float w = this.Width * m_ArrowImagePercentage / 100.0f;
			float h = this.Height * m_ArrowImagePercentage / 100.0f;
			float xc = this.Width * 0.5f;
			float yc = this.Height * 0.5f;

			// The default needle is a green arrow from the centre up to 40 percent of the height,
			// for example (50,50) to (50,10) in a 100 by 100 control. An image keeps its own width
			// but is stretched to 80 percent of the height and centred on the middle point.
			if (m_NeedleImage == null)
			{
				Pen p = new Pen(Brushes.Green, 4);
				p.EndCap = LineCap.ArrowAnchor;
				g.DrawLine(p, xc, yc, xc, yc - h * 0.5f);
				p.Dispose();
			}
			else
			{
				RectangleF rect = new RectangleF(xc - m_NeedleImage.Width * 0.5f, yc - h * 0.5f, m_NeedleImage.Width, h);
				g.DrawImage(m_NeedleImage, rect);
			}
		}

		private void DrawCompass(Graphics g)
		{
			Matrix org = g.Transform;

			if (CompassImage == null)
			{
				float w = this.Width * m_ArrowImagePercentage / 100.0f;
				float h = this.Height * m_ArrowImagePercentage / 100.0f;

				using (Pen pen = new Pen(Color.White, 9))
				{
					g.DrawEllipse(pen, (Width - w) * 0.5f, (Height - h) * 0.5f, w, h);
				}

				using (Pen pen = new Pen(this.ForeColor, 6))
				{
					g.DrawEllipse(pen, (Width -w) * 0.5f, (Height - h) * 0.5f, w, h);

					// The north mark starts at the origin of the rotated space, so it turns with
					// the dial.
					Matrix m = GetMatrix(org, -m_bearing);
					g.Transform = m;
					g.DrawLine(pen, 0, 0, 0, -h * 0.5f);
				}
			}
			else
			{
				Matrix m = GetMatrix(org, -m_bearing);
				g.Transform = m;
				g.DrawImage(CompassImage, -CompassImage.Width * 0.5f, -CompassImage.Height * 0.5f);
			}

			g.Transform = org;
		}

		private void DrawLetter(Graphics g, Image img, string letter, float angle)
		{
			// The letter sits at the dial's top edge turned by angle minus Bearing. With no dial
			// image in a 100 by 100 control at Bearing 0, E's point (0,−40) turns 90 degrees to
			// (40,0) and lands at (90,50).
			float indicatorLen = CompassImage == null ? this.Height * m_ArrowImagePercentage / 100.0f : CompassImage.Height;
			PointF[] points = new PointF[] { new PointF(0, -indicatorLen * 0.5f) };

			// GetMatrix starts from an identity matrix here, so the point is in control
			// coordinates. The Graphics transform, including any parent offset, is applied when
			// the letter is drawn.
			Matrix m = GetMatrix(new Matrix(), -m_bearing + angle);
			m.TransformPoints(points);
			PointF outloc = points[0];

			if (img == null)
			{
				Color color = angle == 0 ? Color.Red : Color.Blue;
				Font font = new Font("Arial", 22);
				Brush b = new SolidBrush(color);
				StringFormat f = StringFormat.GenericDefault;
				f.LineAlignment = StringAlignment.Center;
				f.Alignment = StringAlignment.Center;

				g.DrawString(letter, font, b, outloc, f);

				f.Dispose();
				font.Dispose();
				b.Dispose();
				Pen p = new Pen(color);
				g.DrawLine(p, this.Width * 0.5f, this.Height * 0.5f, outloc.X, outloc.Y);
				p.Dispose();
			}
			else
			{
				g.DrawImage(img, (outloc.X - img.Width * 0.5f), (outloc.Y - img.Height * 0.5f));
			}
		}
		#endregion

		#region C#
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing && m_timer != null)
			{
				m_timer.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion
	}
}
