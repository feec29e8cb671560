namespace OpenNETCF.IO.Serial.GPS
{
    /// <summary>
    /// Indicates the status of what is reported in a notification.
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// It is not kwown whether the information is valid or not.
        /// </summary>
        NotSet,
        /// <summary>
        /// Information is valid.
        /// </summary>
        OK,
        /// <summary>
        /// Information is not valid at this time.
        /// </summary>
        Warning
    }
}
