/*
 * Works around a Windows serial driver setting: some drivers leave fAbortOnError set in the port's
 * DCB, and then the first line error aborts every later read and write until ClearCommError is
 * called, which SerialPort does not do. Execute opens the port, clears pending errors and the flag,
 * and closes it again, before the port is opened by SerialPort. On other systems it does nothing.
 * Failures throw IOException.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace GenLib.Utils
{
    public static class SerialPortFixer
    {
        public static void Execute(string portName)
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            if (string.IsNullOrEmpty(portName)) throw new ArgumentNullException("portName");

            // The \\.\ prefix is needed for COM10 and above.
            using (SafeFileHandle handle = CreateFile(@"\\.\" + portName, GenericRead | GenericWrite, 0,
                IntPtr.Zero, OpenExisting, FileAttributeNormal, IntPtr.Zero))
            {
                if (handle.IsInvalid) throw WinIOError("open " + portName);

                int errors;
                if (!ClearCommError(handle, out errors, IntPtr.Zero)) throw WinIOError("clear errors on " + portName);

                var dcb = new Dcb();
                dcb.DCBlength = (uint)Marshal.SizeOf(typeof(Dcb));
                if (!GetCommState(handle, ref dcb)) throw WinIOError("read the state of " + portName);

                if ((dcb.Flags & AbortOnErrorFlag) == 0) return;
                dcb.Flags &= ~AbortOnErrorFlag;
                if (!SetCommState(handle, ref dcb)) throw WinIOError("write the state of " + portName);
            }
        }

        static IOException WinIOError(string what)
        {
            var win32 = new Win32Exception(Marshal.GetLastWin32Error());
            return new IOException($"Cannot {what}: {win32.Message}", win32);
        }

        const uint GenericRead = 0x80000000;
        const uint GenericWrite = 0x40000000;
        const uint OpenExisting = 3;
        const uint FileAttributeNormal = 0x80;
        /// <summary>
        /// fAbortOnError is bit 14 of the DCB bit fields.
        /// </summary>
        const uint AbortOnErrorFlag = 1u << 14;

        [StructLayout(LayoutKind.Sequential)]
        struct Dcb
        {
            public uint DCBlength;
            public uint BaudRate;
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort wReserved1;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetCommState(SafeFileHandle handle, ref Dcb dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetCommState(SafeFileHandle handle, ref Dcb dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool ClearCommError(SafeFileHandle handle, out int errors, IntPtr comStat);
    }
}
