/*
 * Holds what a button shows, an image and wrapped text placed by TextImageRelation, on top of its
 * own Frame. ButtonRenderer reads these values to lay out and paint the button.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Represent a button.
	/// </summary>
	public class Button
	{
		/// <summary>
		/// Each button owns its frame, and the property is read-only, so size, position and colours
		/// are changed through the returned Frame's properties.
		/// </summary>
		private Frame m_frame = new Frame();

		private string m_text;
		private Font m_font = new Font("Arial", 12F);
		private Color m_foreColor = Color.Black;
		private Image m_image;
		/// <summary>
		/// ButtonRenderer handles ImageAboveText and ImageBeforeText specially and centres the text
		/// for any other value.
		/// </summary>
		private TextImageRelation m_textImageRelation = TextImageRelation.ImageAboveText;
		internal int TextImageSpace = 5;

		/// <summary>
		/// Get the frame that represent this button.
		/// </summary>
		public Frame Frame
		{
			get { return m_frame; }
		}

		/// <summary>
		/// Get or set the text on the button.
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>
		/// Get or set the font that the text use.
		/// </summary>
		public Font Font
		{
			get { return m_font; }
			set { m_font = value; }
		}
		
		/// <summary>
		/// Get or set the forecolor of the button.
		/// </summary>
		public Color ForeColor
		{
			get { return m_foreColor; }
			set { m_foreColor = value; }
		}

		/// <summary>
		/// Get or set the image associated with this button.
		/// </summary>
		public Image Image
		{
			get { return m_image; }
			set { m_image = value; }
		}

		/// <summary>
		/// Get or set the positon of the text associated with the image.
		/// </summary>
		public TextImageRelation TextImageRelation
		{
			get { return m_textImageRelation; }
			set { m_textImageRelation = value; }
		}
	}
}
