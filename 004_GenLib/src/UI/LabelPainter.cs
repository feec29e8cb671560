/*
 * Lays out small labels (texts and images) in lines inside a rectangle, like words in a paragraph:
 * each Draw places an item after the previous one on the current line, or at the far end of the
 * line when its Alignment is Far; NextLine starts a new line under the tallest item of the current
 * one. With AutoWrap an item that does not fit the rest of the line starts a new line; without it
 * the item is cut at the rectangle's edge. Nothing is drawn below the rectangle.
 */
using System;
using System.Drawing;

namespace GenLib.UI
{
    public class LabelPainter
    {
        const int Spacing = 4;

        readonly Graphics m_graphics;
        readonly Rectangle m_bounds;
        int m_near;
        int m_far;
        int m_top;
        int m_lineHeight;

        public LabelPainter(Graphics graphics, Rectangle bounds)
        {
            m_graphics = graphics;
            m_bounds = bounds;
            m_near = bounds.Left;
            m_far = bounds.Right;
            m_top = bounds.Top;
            AutoWrap = true;
        }

        public Font Font { get; set; }

        public bool AutoWrap { get; set; }

        public void Draw(LabelItem item)
        {
            if (m_top >= m_bounds.Bottom)
                return;

            Size size = item.Measure(m_graphics, Font, m_far - m_near);
            if (AutoWrap && m_near > m_bounds.Left && size.Width > m_far - m_near)
            {
                NextLine();
                if (m_top >= m_bounds.Bottom)
                    return;
                size = item.Measure(m_graphics, Font, m_far - m_near);
            }

            Rectangle rect;
            if (item.Alignment == StringAlignment.Far)
            {
                rect = new Rectangle(m_far - size.Width, m_top, size.Width, size.Height);
                m_far -= size.Width + Spacing;
            }
            else
            {
                rect = new Rectangle(m_near, m_top, size.Width, size.Height);
                m_near += size.Width + Spacing;
            }
            m_lineHeight = Math.Max(m_lineHeight, size.Height);

            Region clip = m_graphics.Clip;
            m_graphics.SetClip(Rectangle.Intersect(rect, m_bounds));
            item.Paint(m_graphics, Font, rect);
            m_graphics.Clip = clip;
        }

        public void NextLine()
        {
            m_top += m_lineHeight;
            m_near = m_bounds.Left;
            m_far = m_bounds.Right;
            m_lineHeight = 0;
        }
    }

    public abstract class LabelItem
    {
        /// <summary>
        /// Near places the item after the previous one, Far at the far end of the line.
        /// </summary>
        public StringAlignment Alignment { get; set; }

        public abstract Size Measure(Graphics graphics, Font font, int availableWidth);

        public abstract void Paint(Graphics graphics, Font font, Rectangle bounds);
    }

    public class ImageLabelItem : LabelItem
    {
        readonly Image m_image;

        public ImageLabelItem(Image image)
        {
            m_image = image;
        }

        public override Size Measure(Graphics graphics, Font font, int availableWidth)
        {
            return m_image == null ? Size.Empty : m_image.Size;
        }

        public override void Paint(Graphics graphics, Font font, Rectangle bounds)
        {
            if (m_image != null)
                graphics.DrawImage(m_image, bounds.Location);
        }
    }

    public class TextLabelItem : LabelItem
    {
        readonly string m_text;

        public TextLabelItem(string text)
        {
            m_text = text ?? "";
            Color = Color.Black;
            BackColor = Color.Transparent;
            Margin = 2;
            InnerHoriAlignment = StringAlignment.Near;
        }

        public Color Color { get; set; }
        public Color BackColor { get; set; }
        /// <summary>Space between the text and the edge of its box, on every side.</summary>
        public int Margin { get; set; }
        /// <summary>Where the text sits inside a box made wider than the text by MinWidth.</summary>
        public StringAlignment InnerHoriAlignment { get; set; }
        /// <summary>Replaces the painter's font for this item.</summary>
        public Font Font { get; set; }
        /// <summary>Keeps the text on one line.</summary>
        public bool NoWrap { get; set; }
        public int MinWidth { get; set; }
        /// <summary>0 for no limit.</summary>
        public int MaxLineCount { get; set; }

        StringFormat Format
        {
            get
            {
                var format = new StringFormat { Alignment = InnerHoriAlignment, Trimming = StringTrimming.EllipsisCharacter };
                if (NoWrap)
                    format.FormatFlags |= StringFormatFlags.NoWrap;
                return format;
            }
        }

        public override Size Measure(Graphics graphics, Font font, int availableWidth)
        {
            Font f = Font ?? font;
            int textWidth = Math.Max(1, availableWidth - 2 * Margin);
            SizeF size = NoWrap ? graphics.MeasureString(m_text, f) : graphics.MeasureString(m_text, f, textWidth, Format);
            int lineHeight = (int)Math.Ceiling(f.GetHeight(graphics));
            int height = (int)Math.Ceiling(size.Height);
            if (MaxLineCount > 0)
                height = Math.Min(height, lineHeight * MaxLineCount);
            int width = Math.Max((int)Math.Ceiling(size.Width) + 2 * Margin, MinWidth);
            return new Size(Math.Min(width, Math.Max(availableWidth, 0)), height + 2 * Margin);
        }

        public override void Paint(Graphics graphics, Font font, Rectangle bounds)
        {
            if (BackColor.A > 0)
                using (var brush = new SolidBrush(BackColor))
                    graphics.FillRectangle(brush, bounds);

            var textRect = new RectangleF(bounds.X + Margin, bounds.Y + Margin, bounds.Width - 2 * Margin, bounds.Height - 2 * Margin);
            using (var brush = new SolidBrush(Color))
                graphics.DrawString(m_text, Font ?? font, brush, textRect, Format);
        }
    }
}
