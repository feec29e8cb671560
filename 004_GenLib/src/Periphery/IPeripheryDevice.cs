/*
 * Common contract for peripheral devices: Connect and Disconnect drive a five-state Status, and
 * changes and failures are reported through StatusChanged and ErrorOccurred.
 */
using System;
using System.IO;

namespace GenLib.Periphery
{
    public enum PeripheryDeviceStatus { Connecting, Connected, Disconnecting, Disconnected, ErrorOccured, Reconnecting, NotConnected = Disconnected }
    public interface IPeripheryDevice
    {

        PeripheryDeviceStatus Status { get; }

        event EventHandler<StatusChangedEventArgs> StatusChanged;
        event EventHandler<ErrorEventArgs> ErrorOccurred;

        void Connect();
        void Disconnect();
    }
}
