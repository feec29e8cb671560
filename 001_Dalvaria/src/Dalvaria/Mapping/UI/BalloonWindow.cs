/*
 * Shows a borderless window whose visible area is cut to a rounded frame outline with a tail, and
 * paints that outline in blue. Each size change rebuilds the path in UpdateRegionPath and applies
 * it as the window's Region. OnPaint then strokes the same path, so the outline can only appear
 * once the window has been sized.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dalvaria.Mapping.UI
{
	public class BalloonWindow : Form
	{
		private Point m_tailLocation;
		private GraphicsPath m_regionPath;

		public BalloonWindow()
		{
			InitializeComponent();
			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(100, 200);
		}

		public Point TailLocation
		{
			get { return m_tailLocation; }
			set { m_tailLocation = value; }
		}

		private void UpdateRegionPath()
		{
			Frame f = new Frame();
			f.CornerRad = 20;
			f.TailLocation = new Point(10, 10);
			f.HasTail = true;
			f.Location = new Point(100, 100);
			f.Size = new Size(Width/2, Height/2);

			// The path comes back in frame-local coordinates, with the tail tip at TailLocation
			// minus Location: (10,10) − (100,100) = (−90,−90). Translating by Location below puts
			// the tip back at (10,10) in window coordinates.
			if (m_regionPath != null)
				m_regionPath.Dispose();
			m_regionPath = FrameRenderer.GetFramePath(f);

			Matrix m = new Matrix();
			m.Translate(f.Location.X, f.Location.Y);
			m_regionPath.Transform(m);
			m.Dispose();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			UpdateRegionPath();
			Region r = new Region(m_regionPath);
			Region old = this.Region;
			this.Region = r;
			if (old != null)
				old.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// m_regionPath stays null until OnSizeChanged has run once.
			if (m_regionPath != null)
			{
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				Pen p = new Pen(Color.Blue);
				p.Width = 2;
				e.Graphics.DrawPath(p, m_regionPath);
				p.Dispose();
			}
		}

		#region C#
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form 设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BalloonWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Crimson;
			this.ClientSize = new System.Drawing.Size(378, 271);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BalloonWindow";
			this.Text = "BalloonWindow";
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
