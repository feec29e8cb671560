namespace OpenNETCF.IO.Serial.GPS
{
    /// <summary>
    /// Provides direction as indicated by the index. 0,1,2,4 map to
    /// traditional Cardinal (N,E,S,W). Overflow directions indicated travel
    /// across one of these. Stationary (9) indicates no direction.
    /// </summary>
	public enum CardinalDirection
	{
        /// <summary>
        /// Traveling North, or up.
        /// </summary>
		North=0,
        /// <summary>
        /// Traveling East, or to the right.
        /// </summary>
		East=1,
        /// <summary>
        /// Traveling South, or down.
        /// </summary>
		South=2,
        /// <summary>
        /// Traveling West, or to the left.
        /// </summary>
		West=4,
        /// <summary>
        /// Traveling in a North and West direction.
        /// </summary>
		NorthWest=5,
        /// <summary>
        /// Traveling in a North and East direction.
        /// </summary>
		NorthEast=6,
        /// <summary>
        /// Traveling in a South and West direction.
        /// </summary>
		SouthWest=7,
        /// <summary>
        /// Traveling in a South and East direction.
        /// </summary>
		SouthEast=8,
        /// <summary>
        /// In the process of a change in direction, or not moving at all.
        /// </summary>
		Stationary=9
	}
}
