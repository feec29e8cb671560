namespace OpenNETCF.IO.Serial.GPS
{
    /// <summary>
    /// Indicates the status of the GPS adapter.
    /// </summary>
    public enum States
    {
        /// <summary>
        /// GPS notification pipeline is opening and getting ready.
        /// </summary>
        Opening,
        /// <summary>
        /// GPS notification pipelined is open and ready.
        /// </summary>
        Running,
        /// <summary>
        /// GPS notification pipeline is shutting down.
        /// </summary>
        Stopping,
        /// <summary>
        /// GPS notification pipeline is closed.
        /// </summary>
        Stopped
    }
}
