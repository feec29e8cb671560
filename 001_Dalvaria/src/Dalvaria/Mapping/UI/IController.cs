using System;
using System.Windows.Forms;

namespace Dalvaria.Mapping.UI
{
	/// <summary>Controller interface.</summary>
	public interface IController
	{
		/// <summary>Draw the UI to a graphics object.</summary>
		/// <param name="e">The paint event arguments.</param>
		void Draw(PaintEventArgs e);

		/// <summary>Occurs when the control or one of its children is invalidated.</summary>
		event EventHandler Invalidated;
	}
}
