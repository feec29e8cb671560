/*
 * Layout contract: report a preferred size under a limit, then receive the final rectangle through
 * DoLayout and expose it as Rect.
 */
using System.Drawing;

namespace Dalvaria.Mapping.UI.Layout
{
	interface IBox
	{
		SizeF GetPreferSize(SizeF max);

		void DoLayout(RectangleF actualRect);

		RectangleF Rect { get; }
	}
}
