/*
 * Keeps one instance of the program running per user. IsAlreadyRunning takes a lock file in the
 * user's local application data folder and holds it open and locked until the process ends
 * (FileShare.None refuses a second opener on Windows; the byte-range lock does it under Mono, where
 * named mutexes and share modes are not seen by other processes). SwitchToCurrentInstance brings
 * the running instance's window to the front on Windows and only logs elsewhere. Run runs the
 * main form's message loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GenLib.Utils
{
    public static class SingleApplication
    {
        const string LogSource = "SingleApplication";
        const int SW_RESTORE = 9;

        /// <summary>
        /// Held for the life of the process once this instance owns the lock.
        /// </summary>
        static FileStream s_lockFile;

        /// <summary>
        /// True when another process of this program holds the lock. Otherwise this process takes
        /// it (and later calls return false). When the lock file cannot be created at all, the
        /// problem is logged and false is returned, so the program still starts.
        /// </summary>
        public static bool IsAlreadyRunning()
        {
            if (s_lockFile != null) return false;

            string path = LockFilePath();
            FileStream file = null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                file.Lock(0, 1);
                s_lockFile = file;
                return false;
            }
            catch (IOException ex)
            {
                if (file != null) file.Dispose();
                Logger.Info(LogSource, $"Lock file \"{path}\" is held by another instance: {ex.Message}");
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                if (file != null) file.Dispose();
                Logger.Warn(LogSource, $"Cannot use lock file \"{path}\": {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Restores and activates the main window of the other running process of this program.
        /// </summary>
        public static void SwitchToCurrentInstance()
        {
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Logger.Info(LogSource, "Bringing the running instance to the front is only supported on Windows");
                return;
            }

            using (Process current = Process.GetCurrentProcess())
            {
                foreach (Process other in Process.GetProcessesByName(current.ProcessName))
                {
                    using (other)
                    {
                        if (other.Id == current.Id) continue;
                        IntPtr window = other.MainWindowHandle;
                        if (window == IntPtr.Zero) continue;
                        if (IsIconic(window)) ShowWindow(window, SW_RESTORE);
                        SetForegroundWindow(window);
                        return;
                    }
                }
            }
            Logger.Info(LogSource, "No window of the running instance found");
        }

        public static void Run(Form mainForm)
        {
            if (mainForm == null) throw new ArgumentNullException("mainForm");
            Application.Run(mainForm);
        }

        /// <summary>
        /// One lock per program name and user; every copy of the program shares the user's data
        /// folder, so the install folder does not count.
        /// </summary>
        static string LockFilePath()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string name = entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(folder)) folder = Path.GetTempPath();
            return Path.Combine(Path.Combine(folder, "GenLib"), name + ".lock");
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);
    }
}
