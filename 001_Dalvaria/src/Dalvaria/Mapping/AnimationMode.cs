namespace Dalvaria.Mapping
{
	/// <summary>Animation mode.</summary>
	public enum AnimationMode
	{
		/// <summary>Linear animation.</summary>
		Linear,
	}
}
