/*
 * Carries a peripheral's status change (old and new status, and an optional message) for the
 * StatusChanged events of IPeripheryDevice.
 */
using System;

namespace GenLib.Periphery
{
    /// <summary>
    /// Message is only set by the three-argument constructor and is null otherwise.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        public readonly PeripheryDeviceStatus OldStatus;
        public readonly PeripheryDeviceStatus NewStatus;
        public readonly string Message;

        public StatusChangedEventArgs(PeripheryDeviceStatus from, PeripheryDeviceStatus to)
        {
            this.OldStatus = from;
            this.NewStatus = to;
        }

        public StatusChangedEventArgs(PeripheryDeviceStatus from, PeripheryDeviceStatus to, string message):this(from, to)
        {
            Message = message;
        }
    }
}
