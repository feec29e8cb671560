/*
 * Exposes a writer for standard input and an event that reports console input being read.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security;

namespace GenLib.Utils
{
    public interface IConsoleAutomator
    {
        StreamWriter StandardInput { get; }
        event EventHandler<ConsoleInputReadEventArgs> StandardInputRead;
    }
}
