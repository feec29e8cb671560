/*
 * Event data for a status message: its severity (StatusMessageType) and its text.
 */
using System;

namespace GenLib.Utils
{
    public class StatusMessageEventArgs : EventArgs
    {
        public StatusMessageEventArgs(StatusMessageType type, string message)
        {
            Type = type;
            Message = message;
        }

        public StatusMessageType Type { get; }

        public string Message { get; }
    }
}
