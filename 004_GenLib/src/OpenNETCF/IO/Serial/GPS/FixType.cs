namespace OpenNETCF.IO.Serial.GPS
{
    /// <summary>
    /// Provides information about whether the altitude is valid in GPS notifications.
    /// </summary>
	public enum FixType
	{
        /// <summary>
        /// Whether a fix was found is not supported by the GPS Device.
        /// </summary>
		NotSet,
        /// <summary>
        /// No fix found.
        /// </summary>
		NoAltitude,
        /// <summary>
        /// Altitude is valid.
        /// </summary>
		WithAltitude
	}
}
