/*
 * Draws a rounded button that shows a navigation turn's arrow image and its distance. Location,
 * Size and Alpha write straight through to the button's frame. Setting Turn rebuilds the button's
 * text and image. Draw paints through ButtonRenderer and does nothing until a turn has been set or
 * while the renderer is hidden. It restores the graphics transform afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Cydelio;

using Dalvaria.Mapping.Properties;

namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Renderer for a turn arrow ball.
	/// </summary>
	public class TurnArrowRenderer: IRenderable
	{
		Cydelio.mvMap m_map;

		Point m_location;
		Size m_size;
		mvTurn? m_turn;
		/// <summary>
		/// Holds all visual state; ButtonRenderer draws only what has been pushed into this button.
		/// </summary>
		Button m_button = new Button();
		bool m_visible = true;
		byte m_alpha = 150;

		/// <summary>Construct a new turn arrow renderer.</summary>
		/// <param name="map">Map to use when rendering.</param>
		public TurnArrowRenderer(Cydelio.mvMap map)
		{
			// A null map is rejected here, so m_map is never null after construction.
			if (map == null)
				throw new ArgumentNullException("map");

			m_map = map;

			m_button.Frame.CornerRad = 5;
			m_button.ForeColor = Color.Yellow;
			m_button.Font = new Font("Arial", 20, FontStyle.Bold);
		}

		/// <summary>Gets or sets the location of the control.</summary>
		public Point Location
		{
			set
			{
				m_location = value;

				// Location and size are mirrored into the button frame so that the frame is drawn
				// where the renderer is placed.
				m_button.Frame.Location = value;
			}

			get { return m_location; }
		}

		/// <summary>Gets or sets the size of the control.</summary>
		public Size Size
		{
			set
			{
				m_size = value;

				m_button.Frame.Size = value;
			}

			get { return m_size; }
		}

		/// <summary>Gets or sets the turn information.</summary>
		public mvTurn Turn
		{
			set
			{
				m_turn = value;
				UpdateButton();
			}

			// Reading Turn before it is ever assigned throws InvalidOperationException, because
			// the nullable has no value yet.
			get { return m_turn.Value; }
		}

		private void UpdateButton()
		{
			if (m_turn == null)
				return;

			mvTurn turn = m_turn.Value;

			// Distances over 1000 m become kilometres with one decimal: 1234 gives "1.2 KM".
			// Shorter ones are rounded down to a step that shrinks with distance: 734 gives 700 M,
			// 237 gives 200 M, 87 gives 80 M and 23 gives 20 M. Exactly 1000 takes the 100-metre
			// step and gives 1000 M.
			string distance = string.Empty;
			int dist = turn.nMetresFromLastTurn;
			if (dist > 1000)
			{
				distance = string.Format("{0:0.0} KM", dist / 1000.0f);
			}
			else
			{
				if (dist > 500)
				{
					dist = (dist / 100) * 100;
				}
				else if (dist > 100)
				{
					dist = (dist / 50) * 50;
				}
				else if (dist > 50)
				{
					dist = (dist / 10) * 10;
				}
				else if (dist > 5)
				{
					dist = (dist / 5) * 5;
				}

				// A distance of 5 or less keeps its exact value, and a zero or negative distance
				// leaves the text empty.
				if (dist > 0)
					distance = string.Format("{0} M", dist);
			}

			m_button.Text = distance;

			// Any turn type without a case here clears the image, so an arrow from an earlier turn
			// is not carried over.
			switch (turn.eTurnType)
			{
				case Cydelio.mvNavigateTurnType.mvNAVTURN_LEFT:
					m_button.Image = Properties.Resources.mvNAVTURN_LEFT;
					break;

				case Cydelio.mvNavigateTurnType.mvNAVTURN_RIGHT:
					m_button.Image = Properties.Resources.mvNAVTURN_RIGHT;
					break;

				case Cydelio.mvNavigateTurnType.mvNAVTURN_STRAIGHT:
					m_button.Image = Properties.Resources.mvNAVTURN_STRAIGHT;
					break;

				case Cydelio.mvNavigateTurnType.mvNAVTURN_VEER_LEFT:
					m_button.Image = Properties.Resources.mvNAVTURN_VEER_LEFT;
					break;

				case Cydelio.mvNavigateTurnType.mvNAVTURN_VEER_RIGHT:
					m_button.Image = Properties.Resources.mvNAVTURN_VEER_RIGHT;
					break;

				case Cydelio.mvNavigateTurnType.mvNAVTURN_UTURN:
					m_button.Image = Properties.Resources.mvNAVTURN_UTURN;
					break;

				default:
					m_button.Image = null;
					break;
			}
		}

		/// <summary>Gets or sets a value indicating whether the control is visible.</summary>
		public bool Visible
		{
			set { m_visible = value; }
			get { return m_visible; }
		}

		/// <summary>Gets or sets the alpha blend value.</summary>
		public byte Alpha
		{
			set
			{
				m_alpha = value;

				// The same alpha is applied to the outline and to both gradient fill colours. The
				// outline width and gradient mode are set here as well.
				m_button.Frame.OutlineColor = Color.FromArgb(value, Color.White);
				m_button.Frame.OutlineWidth = 5;
				m_button.Frame.FillColor = Color.FromArgb(value, Color.SlateBlue);
				m_button.Frame.FillColor2 = Color.FromArgb(value, Color.DarkBlue);
				m_button.Frame.GradientFill = true;
			}
			get { return m_alpha; }
		}

		/// <summary>Draw the value.</summary>
		/// <param name="e">Event arguments.</param>
		public void Draw(PaintEventArgs e)
		{
			if (m_turn == null || !m_visible)
				return;

			// Save state.
			var saveState = e.Graphics.Transform;

			ButtonRenderer.Draw(e, m_button);

			// Restore state.
			e.Graphics.Transform = saveState;
			saveState.Dispose();
		}
	}
}
