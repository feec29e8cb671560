/*
 * Reports a GPS sensor's condition: not connected, searching for satellites, holding a fix, or
 * failed after an error.
 */
namespace GenLib.Location
{
    public enum GpsSensorStatus
    {
        /// <summary>Sensor isn't connected</summary>
        Disconnected,
        /// <summary>Sensor is looking for satellites</summary>
        Searching,
        /// <summary>Sensor has a fix</summary>
        Fixed,
        /// <summary>An error has occurred</summary>
        ErrorOccured,
    }
}
