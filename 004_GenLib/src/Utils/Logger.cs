/*
 * Writes log lines through log4net, configured in code: a rolling file log.txt in a Logs folder
 * under the application's base directory (or under the temp folder when that one cannot be
 * created), rolled once a day and at 10 MB. Each line carries the time, thread, level and the
 * caller's source name. Debug lines are written only while DebugEnabled is true. Log (the older
 * API) writes to the same file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace GenLib.Utils
{
    public static class Logger
    {
        /// <summary>
        /// A repository of its own, so a host that configures log4net for itself is not
        /// disturbed.
        /// </summary>
        const string RepositoryName = "GenLib";
        const string LogFileName = "log.txt";
        const string DefaultSource = "General";

        static readonly object s_configLock = new object();
        static Hierarchy s_repository;
        static volatile bool s_debugEnabled;

        /// <summary>
        /// When false, Debug calls return at once and write nothing.
        /// </summary>
        public static bool DebugEnabled
        {
            get { return s_debugEnabled; }
            set { s_debugEnabled = value; }
        }

        public static void Info(string source, string message)
        {
            Write(Level.Info, source, message);
        }

        public static void Warn(string source, string message)
        {
            Write(Level.Warn, source, message);
        }

        public static void Error(string source, string message)
        {
            Write(Level.Error, source, message);
        }

        public static void Fatal(string source, string message)
        {
            Write(Level.Fatal, source, message);
        }

        /// <summary>
        /// The message is written as given: braces in it are not format items.
        /// </summary>
        public static void Debug(string source, string message)
        {
            if (!s_debugEnabled) return;
            Write(Level.Debug, source, message);
        }

        /// <summary>
        /// string.Format style. The text is built only while debug output is on; a format that
        /// does not fit its arguments is written as it is, followed by the arguments.
        /// </summary>
        public static void Debug(string source, string format, params object[] args)
        {
            if (!s_debugEnabled) return;
            Write(Level.Debug, source, SafeFormat(format, args));
        }

        /// <summary>
        /// Folder the log file is written to (created on first use).
        /// </summary>
        internal static string LogFolder { get; private set; }

        static string SafeFormat(string format, object[] args)
        {
            if (format == null) return string.Empty;
            if (args == null || args.Length == 0) return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                var sb = new StringBuilder(format);
                foreach (object a in args)
                {
                    sb.Append(" | ").Append(a == null ? "null" : a.ToString());
                }
                return sb.ToString();
            }
        }

        static void Write(Level level, string source, string message)
        {
            try
            {
                Hierarchy repo = EnsureConfigured();
                string name = string.IsNullOrEmpty(source) ? DefaultSource : source;
                repo.GetLogger(name).Log(typeof(Logger), level, message ?? string.Empty, null);
            }
            catch (Exception ex)
            {
                // Logging must never take the caller down.
                System.Diagnostics.Trace.WriteLine("GenLib.Utils.Logger failed: " + ex.Message);
            }
        }

        static Hierarchy EnsureConfigured()
        {
            Hierarchy repo = s_repository;
            if (repo != null) return repo;

            lock (s_configLock)
            {
                if (s_repository != null) return s_repository;

                string folder = PrepareLogFolder();

                var layout = new PatternLayout(
                    "%date{yyyy-MM-dd HH:mm:ss.fff} [%thread] %-5level %logger - %message%newline");
                layout.ActivateOptions();

                var appender = new RollingFileAppender
                {
                    Name = "GenLibRollingFile",
                    File = Path.Combine(folder, LogFileName),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Composite,
                    DatePattern = ".yyyyMMdd",
                    MaximumFileSize = "10MB",
                    MaxSizeRollBackups = 10,
                    StaticLogFileName = true,
                    Encoding = new UTF8Encoding(false),
                    Layout = layout
                };
                appender.ActivateOptions();

                Hierarchy hierarchy = FindOrCreateRepository();
                hierarchy.Root.RemoveAllAppenders();
                hierarchy.Root.AddAppender(appender);
                // Levels are filtered here only by DebugEnabled, so log4net lets everything pass.
                hierarchy.Root.Level = Level.All;
                hierarchy.Configured = true;

                LogFolder = folder;
                s_repository = hierarchy;
                return hierarchy;
            }
        }

        static Hierarchy FindOrCreateRepository()
        {
            foreach (var r in log4net.LogManager.GetAllRepositories())
            {
                if (r.Name == RepositoryName && r is Hierarchy existing)
                {
                    return existing;
                }
            }
            return (Hierarchy)log4net.LogManager.CreateRepository(RepositoryName);
        }

        /// <summary>
        /// Logs under the base directory; if that folder cannot be created (a read-only install
        /// folder), Logs under a per-application folder in the temp directory.
        /// </summary>
        static string PrepareLogFolder()
        {
            string primary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? ".", "Logs");
            try
            {
                Directory.CreateDirectory(primary);
                return primary;
            }
            catch (Exception)
            {
                string appName = AppDomain.CurrentDomain.FriendlyName ?? "GenLib";
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    appName = appName.Replace(c, '_');
                }
                string fallback = Path.Combine(Path.GetTempPath(), appName, "Logs");
                Directory.CreateDirectory(fallback);
                return fallback;
            }
        }
    }
}
