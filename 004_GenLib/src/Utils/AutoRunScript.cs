/*
 * Runs a batch script with arguments, optionally waiting for it to end. On Windows a .bat/.cmd
 * file runs through "cmd /c" in the script's folder. Elsewhere there is no cmd: a shell script of
 * the same name (.sh) beside it runs through /bin/sh instead, and when there is none the call is
 * logged and skipped.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GenLib.Utils
{
    public static class AutoRunScript
    {
        const string LogSource = "AutoRunScript";

        /// <summary>
        /// args is passed to the script as it is (already quoted by the caller). With wait the
        /// call returns when the script has ended and logs a non-zero exit code.
        /// </summary>
        public static void CallBatchScript(string file, string args, bool wait)
        {
            if (string.IsNullOrEmpty(file)) throw new ArgumentNullException("file");
            args = args ?? String.Empty;

            ProcessStartInfo start;
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The outer quotes keep cmd from stripping the quotes around the script name.
                start = new ProcessStartInfo("cmd.exe", $"/c \"\"{file}\" {args}\"");
            }
            else
            {
                string script = string.Equals(Path.GetExtension(file), ".sh", StringComparison.OrdinalIgnoreCase)
                    ? file : Path.ChangeExtension(file, ".sh");
                if (!File.Exists(script))
                {
                    Logger.Warn(LogSource, $"Cannot run \"{file}\" on this system (no cmd), and there is no \"{script}\"");
                    return;
                }
                start = new ProcessStartInfo("/bin/sh", $"\"{script}\" {args}");
            }

            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!string.IsNullOrEmpty(folder)) start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.CreateNoWindow = true;

            Logger.Info(LogSource, $"Running {start.FileName} {start.Arguments}");
            try
            {
                using (Process process = Process.Start(start))
                {
                    if (!wait || process == null) return;
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        Logger.Warn(LogSource, $"\"{file}\" ended with exit code {process.ExitCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Cannot run \"{file}\": {ex.Message}");
                throw;
            }
        }
    }
}
