/*
 * Contract for objects that paint themselves onto the graphics of a Windows Forms paint event.
 */
using System.Windows.Forms;

namespace Dalvaria.Mapping
{
	public interface IRenderable
	{
		void Draw(PaintEventArgs e);
	}
}
