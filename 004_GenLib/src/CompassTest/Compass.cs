/*
 * A Windows Forms control that draws a compass: a dial, the four cardinal letters and a needle,
 * with dial and letters rotated by the negated Bearing while the needle always points up. Images
 * are optional: without them it draws an ellipse, coloured letters with lines from the centre, and
 * a green arrow. All placement goes through GetMatrix, which centres the dial, scales it to 80% of
 * the control and rotates it. RotateTo either sets Bearing at once or starts a thread-pool timer
 * that moves Bearing to the target in 20 equal steps. Every change to Bearing or an image repaints
 * the control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace CompassTest
{
    public class Compass : Control
    {
        /// <summary>
        /// Number of steps a smooth rotation takes; the timer stops when m_count reaches it.
        /// </summary>
        private float m_segment = 20;

        #region Private Properties

        private Image m_CompassImage;
        private Image m_NeedleImage;
        private Image m_LetterImageN;
        private Image m_LetterImageS;
        private Image m_LetterImageE;
        private Image m_LetterImageW;
        private float m_bearing;
        /// <summary>
        /// Share of the control's width and height that the dial and needle fill.
        /// </summary>
        private int m_ArrowImagePercentage = 80;
        #endregion

        #region Public Properties

        [System.ComponentModel.Description("The image the compass")]
        public Image CompassImage
        {
            get
            {
                return m_CompassImage;
            }
            set
            {
                m_CompassImage = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("The image of the needle.")]
        public Image NeedleImage
        {
            get
            {
                return m_NeedleImage;
            }
            set
            {
                m_NeedleImage = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("The image for the North cardinal point indicator (normally an 'N' letter)")]
        public Image LetterImageN
        {
            get
            {
                return m_LetterImageN;
            }
            set
            {
                m_LetterImageN = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("The image for the South cardinal point indicator (normally an 'S' letter)")]
        public Image LetterImageS
        {
            get
            {
                return m_LetterImageS;
            }
            set
            {
                m_LetterImageS = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("The image for the East cardinal point indicator (normally an 'E' letter)")]
        public Image LetterImageE
        {
            get
            {
                return m_LetterImageE;
            }
            set
            {
                m_LetterImageE = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("The image for the West cardinal point indicator (normally a 'W' letter)")]
        public Image LetterImageW
        {
            get
            {
                return m_LetterImageW;
            }
            set
            {
                m_LetterImageW = value;
                Invalidate();
            }
        }
        [System.ComponentModel.Description("Get or set the current bearing of the neadle")]
        public float Bearing
        {
            get
            {
                return m_bearing;
            }
            set
            {
                // Values inside −360..360 are stored as given; others are reduced with %, which
                // keeps the sign, so 450 becomes 90 and −400 becomes −40. The second check skips
                // the event when the reduced value equals the current one.
                if (m_bearing == value) return;
                if ((value < -360) || (value > 360))
                    value %= 360;
                if (m_bearing == value) return;
                m_bearing = value;
                // Raised with null event arguments, only when the stored value actually changes.
                if (BearingChanged != null)
                    BearingChanged(this, null);
                Invalidate();
            }
        }
        #endregion

        #region Public Events

        public event EventHandler BearingChanged;

        #endregion
        #region RotateAnimation

        private System.Threading.Timer m_timer;
        private float m_targetbearing;
        private float m_delta;
        private int m_count;

        /// <summary>
        /// With smoothly false, the bearing is assigned at once. Otherwise any running animation is
        /// paused, the target is moved to the side that needs at most 180 degrees of turning, and
        /// the per-step delta is stored for TimerCallback.
        /// </summary>
        public void RotateTo(float bearing, bool smoothly)
        {
            if (!smoothly)
            {
                Bearing = bearing;
                return;
            }
            if (m_timer == null)
                m_timer = new System.Threading.Timer(new TimerCallback(TimerCallback));
            m_timer.Change(-1, -1);
            if ((bearing < -360) || (bearing > 360))
                bearing %= 360;
            // Example: from 350 to 10, 10 − 350 = −340 is below −180, so the target becomes 370
            // and the needle turns 20 degrees forward instead of 340 back.
            while (bearing - m_bearing > 180)
                bearing -= 360;
            while (bearing - m_bearing < -180)
                bearing += 360;
            m_targetbearing = bearing;
            // For 350 to 370 this gives (370 − 350) / 20 = 1 degree per step.
            m_delta = (m_targetbearing - m_bearing) / m_segment;
            m_count = 0;
            // Starts at once and repeats every 5 ms, so 20 steps take about 100 ms.
            m_timer.Change(0, 5);
        }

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
            if (m_count >= m_segment)
            {
                m_timer.Change(-1, -1);
                return;
            }
            m_count++;
            // Each value is computed from the fixed target, not from the current bearing, so step
            // 1 of 350→370 is 370 − 1 × 19 = 351 and step 20 lands exactly on 370, which the
            // setter stores as 10.
            Bearing = m_targetbearing - m_delta * (m_segment - m_count);
        }

        #endregion
        public Compass()
        {
            // Double buffering keeps the repeated repaints during an animation from flickering.
            DoubleBuffered = true;
            InitializeComponent();
        }

        /// <summary>
        /// Drawing order puts the dial first, then the letters, and the needle on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            DrawCompass(pe.Graphics);
            DrawLetter(pe.Graphics, m_LetterImageN, "N", 0);
            DrawLetter(pe.Graphics, m_LetterImageE, "E", 90);
            DrawLetter(pe.Graphics, m_LetterImageS, "S", 180);
            DrawLetter(pe.Graphics, m_LetterImageW, "W", 270);
            DrawNeedle(pe.Graphics);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Invalidate();
        }

        private void DrawNeedle(Graphics g)
        {
            // Only the height share is used below; the needle reaches from the centre up to 40% of
            // the height and is never rotated.
            float dx = this.Width * m_ArrowImagePercentage / 100f;
            float dy = this.Height * m_ArrowImagePercentage / 100f;
            float x = this.Width * 0.5f;
            float y = this.Height * 0.5f;
            RectangleF r;
            if (m_NeedleImage == null)
            {
                Pen pen = new Pen(Brushes.Green, 4);
                pen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                g.DrawLine(pen, x, y, x, y - dy * 0.5f);
                pen.Dispose();
                return;
            }
            else
                r = new RectangleF(x - m_NeedleImage.Width * 0.5f, y - dy * 0.5f, m_NeedleImage.Width, dy);
            g.DrawImage(m_NeedleImage, r);
        }

        /// <summary>
        /// Operations are prepended, so a point is rotated first, then scaled, then moved to the
        /// control's centre. The scale maps the dial's own size to 80% of the control: a 200×100
        /// control with a 100×100 dial image scales by 1.6 and 0.8.
        /// </summary>
        private System.Drawing.Drawing2D.Matrix GetMatrix(float angle)
        {
            float dx = this.Width * m_ArrowImagePercentage / 100f;
            float dy = this.Height * m_ArrowImagePercentage / 100f;
            float x = this.Width * 0.5f;
            float y = this.Height * 0.5f;
            float cx, cy;
            if (CompassImage == null)
            {
                // Without an image the dial is taken as a square of side dy, so the letter radius
                // dy/2 lands on the ellipse.
                cx = dy;
                cy = dy;
            }
            else
            {
                cx = CompassImage.Width;
                cy = CompassImage.Height;
            }
            System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
            m.Translate(Width * 0.5f, Height * 0.5f);
            m.Scale(dx / cx, dy / cy);
            m.Rotate(angle);
            return m;
        }

        private void DrawCompass(Graphics g)
        {
            float dx; float dy;
            if (CompassImage == null)
            {
                dx = this.Width * m_ArrowImagePercentage / 100f;
                dy = this.Height * m_ArrowImagePercentage / 100f;
                g.DrawEllipse(Pens.Black, (this.Width - dx) * 0.5f, (this.Height - dy) * 0.5f, dx, dy);
                return;
            }
            else
            {
                System.Drawing.Drawing2D.Matrix m = g.Transform;
                // The previous transform is kept and restored so later drawing is unaffected.
                g.Transform = GetMatrix(-m_bearing);
                g.DrawImage(CompassImage, -CompassImage.Width * 0.5f, -CompassImage.Height * 0.5f);
                g.Transform = m;
            }
        }

        private void DrawLetter(Graphics g, Image img, string letter, float angle)
        {
            float dy;
            if (CompassImage == null)
                dy = this.Height * m_ArrowImagePercentage / 100f;
            else
                dy = CompassImage.Height;
            // The top of the dial in local coordinates, turned to the letter's angle. With no
            // image on a 200×200 control, East maps (0, −80) to (180, 100), right of centre.
            PointF[] p = new PointF[] { new PointF(0, -dy * 0.5f) };
            System.Drawing.Drawing2D.Matrix m = GetMatrix(-m_bearing + angle);
            m.TransformPoints(p);
            PointF pt = p[0];
            if (img == null)
            {
                // North is drawn in red, the other letters in blue.
                Color color = angle == 0 ? Color.Red : Color.Blue;

                Font font = new Font("Arial", 22f);
                Brush brush = new SolidBrush(color);
                StringFormat format = StringFormat.GenericDefault;
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;
                g.DrawString(letter, font, brush, pt, format);
                format.Dispose();
                font.Dispose();
                brush.Dispose();
                Pen pen = new Pen(color);
                g.DrawLine(pen, this.Width * 0.5f, this.Height * 0.5f, pt.X, pt.Y);
                pen.Dispose();
            }
            else
                g.DrawImage(img, pt.X - (float)img.Width * 0.5f, pt.Y - (float)img.Height * 0.5f);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (m_timer != null)
                {
                    m_timer.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
