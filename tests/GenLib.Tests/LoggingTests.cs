/*
 * Checks the logging helpers by reading back the log file they write under Logs in the base
 * directory, and checks the crash reporter by compiling and running a separate small program that
 * crashes. The logging test tags every message with a fresh GUID, so lines left in the same file
 * by earlier runs cannot match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GenLib.Utils;
using Xunit;

namespace GenLib.Tests
{
    public class LoggingTests
    {
        static string ReadLog()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "log.txt");
            // The log is opened with ReadWrite sharing so it can be read while the logger still
            // holds it open.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void LoggerAndLogWriteTheLogFileAndDebugOnlyWhenEnabled()
        {
            string id = Guid.NewGuid().ToString("N");
            // Debug lines are written only while DebugEnabled is true, and the flag is set back to
            // false afterwards.
            Logger.DebugEnabled = false;
            Logger.Info("Test", "info " + id);
            Logger.Debug("Test", "hidden {0}", id);
            // The older Log.Add call writes to the same file.
            Log.Add("old api " + id, "Test");
            Logger.DebugEnabled = true;
            Logger.Debug("Test", "shown {0}", id);
            Logger.DebugEnabled = false;

            string log = ReadLog();
            Assert.Contains("INFO  Test - info " + id, log);
            Assert.Contains("old api " + id, log);
            Assert.Contains("shown " + id, log);
            Assert.DoesNotContain("hidden " + id, log);
        }

        [Fact]
        public void UnhandledExceptionWritesACrashFileWithTheEventTrail()
        {
            // A small program of its own, since an unhandled exception ends the process.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string crashes = Path.Combine(dir, "CrashReports");
            // Earlier reports are removed so exactly one report file exists after the crash.
            if (Directory.Exists(crashes)) Directory.Delete(crashes, true);
            File.WriteAllText(Path.Combine(dir, "crash.cs"),
                "class P { static void Main() { GenLib.Utils.CrashReporter.Init(\"crash-test\"); GenLib.Utils.CrashReporter.Setup();" +
                " GenLib.Utils.CrashReporter.TrackEvent(\"weighing started\"); GenLib.Utils.CrashReporter.TestCrash(); } }");
            // The program is compiled with mcs against GenLib and Windows Forms, and an exit code
            // of 0 means it built.
            Assert.Equal(0, Run("mcs", "-r:GenLib.dll -r:System.Windows.Forms.dll -out:crash.exe crash.cs", dir));

            Assert.NotEqual(0, Run("mono", "crash.exe", dir));

            // The report must hold the name passed to Init, the tracked event and the message of
            // the requested test crash.
            string report = File.ReadAllText(Directory.GetFiles(crashes).Single());
            Assert.Contains("crash-test", report);
            Assert.Contains("weighing started", report);
            Assert.Contains("Test crash requested", report);
        }

        static int Run(string file, string args, string dir)
        {
            // The process is started directly in the given working directory, and the wait has no
            // timeout.
            var p = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir, UseShellExecute = false });
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
