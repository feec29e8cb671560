/*
 * Four non-negative margins that Frame uses to inset its content area.
 */
namespace Dalvaria.Mapping.UI
{
	/// <summary>
	/// Represent the padding of a frame.
	/// </summary>
	public struct Padding
	{
		/// <summary>
		/// Initialize a new instance of Padding class.
		/// </summary>
		/// <param name="all">Used to set all padding to this value.</param>
		public Padding(int all) : this(all, all, all, all)
		{ }
		/// <summary>
		/// Initialize a new instance of Padding class.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <param name="top"></param>
		/// <param name="bottom"></param>
		public Padding(int left, int right, int top, int bottom)
		{
			// Arguments run left, right, top, bottom, unlike the Windows Forms Padding's left,
			// top, right, bottom. Zero is accepted and negatives throw, but the public fields can
			// still be set afterwards without this check.
			if (left < 0 || right < 0 || top < 0 || bottom < 0)
				throw new System.ArgumentOutOfRangeException("any padding should be greater than 0.");

			this.Left = left;
			this.Right = right;
			this.Top = top;
			this.Bottom = bottom;
		}

		public int Left;
		public int Right;
		public int Top;
		public int Bottom;
	}
}
