/*
 * Local crash reporting. TrackEvent keeps a trail of the most recent 100 events in memory (and
 * logs each one). After Setup, an exception that nothing handles (AppDomain.UnhandledException, or
 * Application.ThreadException on the UI thread) is written to a text file in a CrashReports folder
 * under the application's base directory: time, app id, user id, application and system details,
 * the exception and the event trail. Nothing is sent anywhere. A UI-thread exception ends the
 * program after the report is written, as a crash on any other thread does.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GenLib.Utils
{
    public static class CrashReporter
    {
        const string LogSource = "CrashReporter";
        const int MaxTrailEvents = 100;

        static readonly object s_lock = new object();
        static readonly Queue<string> s_trail = new Queue<string>();
        static string s_appId = string.Empty;
        static string s_userId = string.Empty;
        static bool s_isSetup;

        /// <summary>
        /// Identifies the application in the crash reports.
        /// </summary>
        public static void Init(string appId)
        {
            lock (s_lock)
            {
                s_appId = appId ?? string.Empty;
            }
            Logger.Info(LogSource, string.Format("Initialised, app id \"{0}\".", appId));
        }

        /// <summary>
        /// Identifies the installation or user in the crash reports.
        /// </summary>
        public static void SetUserId(string userId)
        {
            lock (s_lock)
            {
                s_userId = userId ?? string.Empty;
            }
            Logger.Info(LogSource, string.Format("User id set to \"{0}\".", userId));
        }

        /// <summary>
        /// Hooks the unhandled-exception events. Call it on the UI thread before Application.Run,
        /// because Application.ThreadException applies to the thread that subscribes. Calling it
        /// again does nothing.
        /// </summary>
        public static void Setup()
        {
            lock (s_lock)
            {
                if (s_isSetup) return;
                s_isSetup = true;
            }

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            try
            {
                // Routes UI exceptions to ThreadException whatever the application's config file
                // says. Only possible before the thread creates its first window.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            }
            catch (InvalidOperationException)
            {
            }
            Application.ThreadException += OnThreadException;
            Logger.Info(LogSource, "Unhandled-exception handlers installed; crash reports go to " + CrashFolder);
        }

        /// <summary>
        /// Adds an event to the trail written into the next crash report.
        /// </summary>
        public static void TrackEvent(string eventName)
        {
            string entry = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}  {1}",
                DateTime.Now, eventName);
            lock (s_lock)
            {
                s_trail.Enqueue(entry);
                while (s_trail.Count > MaxTrailEvents)
                {
                    s_trail.Dequeue();
                }
            }
            Logger.Info(LogSource, "Event: " + eventName);
        }

        /// <summary>
        /// Throws, so the crash path can be tried out.
        /// </summary>
        public static void TestCrash()
        {
            TrackEvent("TestCrash requested");
            throw new InvalidOperationException("Test crash requested through CrashReporter.TestCrash().");
        }

        /// <summary>
        /// Folder the crash reports are written to.
        /// </summary>
        internal static string CrashFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? ".", "CrashReports"); }
        }

        static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            WriteCrashReport(e.Exception, "Application.ThreadException");
            // The program state is unknown after an exception nothing handled; end it the way a
            // crash on another thread ends it.
            System.Environment.Exit(1);
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception
                ?? new Exception("Non-exception object thrown: " + e.ExceptionObject);
            WriteCrashReport(ex, e.IsTerminating
                ? "AppDomain.UnhandledException (terminating)"
                : "AppDomain.UnhandledException");
        }

        /// <summary>
        /// Writes the report and returns its path, or null when no file could be written (the
        /// report then still goes to the log).
        /// </summary>
        internal static string WriteCrashReport(Exception ex, string origin)
        {
            string report = BuildReport(ex, origin);
            string path = null;
            try
            {
                string folder = CrashFolder;
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch (Exception)
                {
                    folder = Path.Combine(Path.GetTempPath(), "CrashReports");
                    Directory.CreateDirectory(folder);
                }

                string name = string.Format(CultureInfo.InvariantCulture, "Crash_{0:yyyyMMdd_HHmmss_fff}", DateTime.Now);
                path = Path.Combine(folder, name + ".txt");
                for (int i = 1; File.Exists(path); i++)
                {
                    path = Path.Combine(folder, name + "_" + i + ".txt");
                }
                File.WriteAllText(path, report, Encoding.UTF8);
            }
            catch (Exception writeError)
            {
                Logger.Error(LogSource, "Unable to write crash report: " + writeError.Message);
                path = null;
            }

            Logger.Fatal(LogSource, string.Format("Unhandled exception ({0}), report {1}:{2}{3}",
                origin, path ?? "not written", System.Environment.NewLine, report));
            return path;
        }

        static string BuildReport(Exception ex, string origin)
        {
            string appId, userId;
            string[] trail;
            lock (s_lock)
            {
                appId = s_appId;
                userId = s_userId;
                trail = s_trail.ToArray();
            }

            DateTime now = DateTime.Now;
            var sb = new StringBuilder();
            string nl = System.Environment.NewLine;
            sb.Append("Crash report").Append(nl);
            sb.Append("Time (local): ").Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture)).Append(nl);
            sb.Append("Time (UTC):   ").Append(now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(nl);
            sb.Append("App id:       ").Append(appId).Append(nl);
            sb.Append("User id:      ").Append(userId).Append(nl);

            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                AssemblyName an = entry.GetName();
                sb.Append("Application:  ").Append(an.Name).Append(' ').Append(an.Version).Append(nl);
            }
            sb.Append("Base folder:  ").Append(AppDomain.CurrentDomain.BaseDirectory).Append(nl);
            sb.Append("OS:           ").Append(System.Environment.OSVersion)
              .Append(System.Environment.Is64BitProcess ? " (64-bit process)" : " (32-bit process)").Append(nl);
            sb.Append("Runtime:      ").Append(Type.GetType("Mono.Runtime") != null ? "Mono " : ".NET ")
              .Append(System.Environment.Version).Append(nl);
            Thread t = Thread.CurrentThread;
            sb.Append("Thread:       ").Append(t.ManagedThreadId)
              .Append(string.IsNullOrEmpty(t.Name) ? string.Empty : " \"" + t.Name + "\"").Append(nl);
            sb.Append("Origin:       ").Append(origin).Append(nl);
            sb.Append(nl);
            sb.Append("Exception:").Append(nl);
            sb.Append(ex != null ? ex.ToString() : "(none)").Append(nl);
            sb.Append(nl);
            sb.Append("Recent events (oldest first, ").Append(trail.Length).Append("):").Append(nl);
            foreach (string entryText in trail)
            {
                sb.Append("  ").Append(entryText).Append(nl);
            }
            return sb.ToString();
        }
    }
}
