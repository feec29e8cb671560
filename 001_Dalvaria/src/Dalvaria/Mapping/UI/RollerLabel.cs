/*
 * Tool-strip label that paints a rounded, half-transparent white frame and then draws the base
 * label content shifted down by m_offset. A timer advances the offset on every tick and repaints,
 * so the content scrolls vertically and wraps around. The frame is resized whenever the label's
 * bounds change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dalvaria.Mapping.UI
{
	public class RollerLabel: ToolStripLabel
	{
		Timer timer1;
		System.ComponentModel.IContainer components;

		private Frame m_frame = new Frame();
		FrameRenderer m_frameRenderer;
		private int m_offset = 0;

		public RollerLabel()
		{
			m_frameRenderer = new FrameRenderer(m_frame);
			InitializeComponent();
		}

		protected override void OnBoundsChanged()
		{
			base.OnBoundsChanged();
		
			int padding = 2;

			m_frame.Size = new Size(Width - padding * 2, Height - padding * 2);
			m_frame.Location = Bounds.Location;
			// This overwrites the line above: the frame is placed in label coordinates with a
			// 2-pixel inset, not at the label's position on the strip.
			m_frame.Location = new Point(padding, padding);
			m_frame.OutlineWidth = 0;
			m_frame.CornerRad = 10;
			m_frame.FillColor = Color.FromArgb(150, Color.White);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			m_frameRenderer.Draw(e);

			// Grab current state, so we can restore later.
			var state = e.Graphics.Save();

			Matrix matrix = new Matrix();
			matrix.Translate(0, m_offset);

			// Assigning Transform replaces any existing transform rather than adding to it. The
			// Save/Restore pair puts the original back for later drawing.
			e.Graphics.Transform = matrix;

			base.OnPaint(e);

			// Restore state.
			e.Graphics.Restore(state);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer1.Enabled = true;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			m_offset += 4;

			// Example: with Height 20 the offset runs 0, 4, ... 20, 24, then jumps to -20, so the
			// content re-enters from above.
			if (m_offset > Height)
				m_offset = -Height;

			Invalidate();
		}

	}
}
