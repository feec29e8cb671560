/*
 * Event data for IConsoleAutomator.StandardInputRead, raised when a console program reads from its
 * standard input. It carries nothing beyond the event itself.
 */
using System;

namespace GenLib.Utils
{
    public class ConsoleInputReadEventArgs : EventArgs
    {
    }
}
