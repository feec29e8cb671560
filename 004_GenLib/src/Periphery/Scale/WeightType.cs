/*
 * Classifies the kind of weight in a scale reading; a field that was never set holds the zero
 * value, Unknown.
 */
using System;

namespace GenLib.Periphery.Scale
{
	[Serializable]
	public enum WeightType
	{
		Unknown,
		/// <summary>Net weight is the weight of material that shows up on the scale</summary>
		Net,
		/// <summary>Gross weight is Net + Tare.</summary>
		Gross,
		Tare,
	}

}
