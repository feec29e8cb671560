/*
 * The older logging API (message first, then source), kept for existing callers. It writes to the
 * same file as Logger: Add at Info level, AddDebug at Debug level (only while
 * Logger.DebugEnabled). LogFirstChanceException, when true, also logs every first-chance
 * exception raised in the application domain, caught or not.
 */
using System;
using System.Runtime.ExceptionServices;

namespace GenLib.Utils
{
    public static class Log
    {
        const string FirstChanceSource = "FirstChanceException";

        static readonly object s_hookLock = new object();
        static bool s_logFirstChance;

        /// <summary>
        /// Set while this thread is logging a first-chance exception, so an exception thrown by
        /// the logging itself is not logged again (and again).
        /// </summary>
        [ThreadStatic]
        static bool t_inFirstChanceHandler;

        public static void Add(string message, string source)
        {
            Logger.Info(source, message);
        }

        public static void AddDebug(string message, string source)
        {
            Logger.Debug(source, message);
        }

        /// <summary>
        /// Setting true subscribes to AppDomain.FirstChanceException (once); false unsubscribes.
        /// </summary>
        public static bool LogFirstChanceException
        {
            get { return s_logFirstChance; }
            set
            {
                lock (s_hookLock)
                {
                    if (value == s_logFirstChance) return;
                    if (value)
                        AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
                    else
                        AppDomain.CurrentDomain.FirstChanceException -= OnFirstChanceException;
                    s_logFirstChance = value;
                }
                Logger.Info(FirstChanceSource, value ? "Logging first-chance exceptions." : "Stopped logging first-chance exceptions.");
            }
        }

        static void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (t_inFirstChanceHandler) return;
            t_inFirstChanceHandler = true;
            try
            {
                Exception ex = e.Exception;
                if (ex == null) return;
                string where = ex.TargetSite != null
                    ? string.Format(" (in {0}.{1})", ex.TargetSite.DeclaringType, ex.TargetSite.Name)
                    : string.Empty;
                Logger.Info(FirstChanceSource, string.Format("{0}: {1}{2}", ex.GetType().FullName, ex.Message, where));
            }
            catch
            {
                // Nothing may escape from here.
            }
            finally
            {
                t_inFirstChanceHandler = false;
            }
        }
    }
}
