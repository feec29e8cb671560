/*
 * Removes old files from registered folders. Each SetFolder call registers a folder with a file
 * name pattern and an age in days, cleans that folder at once and from then on once an hour:
 * files directly in the folder (not in subfolders) whose name matches the pattern and that were
 * last written more than the given number of days ago are deleted; the rest are kept. Patterns
 * use * and ? and, as on Windows, ignore case ("*.*" matches every file). Backslashes in the
 * folder path are read as directory separators on systems that use '/'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace GenLib.Utils
{
    public sealed class FileCleaner
    {
        const string LogSource = "FileCleaner";
        static readonly TimeSpan CleanInterval = TimeSpan.FromHours(1);

        static readonly FileCleaner s_instance = new FileCleaner();

        public static FileCleaner Instance { get { return s_instance; } }

        readonly object m_lock = new object();
        /// <summary>
        /// Keyed by folder and pattern, so one folder can be registered with several patterns;
        /// registering the same pair again replaces its age.
        /// </summary>
        readonly Dictionary<string, Entry> m_entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
        Timer m_timer;

        FileCleaner()
        {
        }

        public void SetFolder(string folder, int days)
        {
            SetFolder(folder, "*", days);
        }

        public void SetFolder(string folder, string pattern, int days)
        {
            if (string.IsNullOrEmpty(folder)) throw new ArgumentNullException("folder");
            if (string.IsNullOrEmpty(pattern)) pattern = "*";

            var entry = new Entry(NormaliseFolder(folder), pattern, days);
            lock (m_lock)
            {
                m_entries[entry.Folder + "|" + pattern] = entry;
                if (m_timer == null)
                {
                    m_timer = new Timer(OnTimer, null, CleanInterval, CleanInterval);
                }
            }
            Logger.Info(LogSource, $"Removing files \"{pattern}\" older than {days} days from \"{entry.Folder}\"");
            Clean(entry);
        }

        void OnTimer(object state)
        {
            Entry[] entries;
            lock (m_lock)
            {
                entries = new Entry[m_entries.Count];
                m_entries.Values.CopyTo(entries, 0);
            }
            foreach (Entry entry in entries)
            {
                Clean(entry);
            }
        }

        static void Clean(Entry entry)
        {
            if (!Directory.Exists(entry.Folder)) return;

            DateTime limit = DateTime.Now.AddDays(-entry.Days);
            string[] files;
            try
            {
                files = Directory.GetFiles(entry.Folder);
            }
            catch (Exception ex)
            {
                Logger.Error(LogSource, $"Cannot list \"{entry.Folder}\": {ex.Message}");
                return;
            }

            foreach (string file in files)
            {
                try
                {
                    if (!entry.Matches(Path.GetFileName(file))) continue;
                    if (File.GetLastWriteTime(file) >= limit) continue;
                    File.Delete(file);
                    Logger.Info(LogSource, $"Deleted \"{file}\"");
                }
                catch (Exception ex)
                {
                    // A file in use stays until a later round.
                    Logger.Warn(LogSource, $"Cannot delete \"{file}\": {ex.Message}");
                }
            }
        }

        static string NormaliseFolder(string folder)
        {
            if (Path.DirectorySeparatorChar != '\\')
            {
                folder = folder.Replace('\\', Path.DirectorySeparatorChar);
            }
            folder = Path.GetFullPath(folder);
            // Trailing separators are dropped so "X" and "X\" are one folder; a root keeps its own.
            string trimmed = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return trimmed.Length == 0 || trimmed.EndsWith(":") ? folder : trimmed;
        }

        sealed class Entry
        {
            public readonly string Folder;
            public readonly int Days;
            readonly Regex m_pattern;

            public Entry(string folder, string pattern, int days)
            {
                Folder = folder;
                Days = days;
                // "*.*" means every file on Windows, also names without a dot.
                string p = pattern == "*.*" ? "*" : pattern;
                m_pattern = new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            public bool Matches(string fileName)
            {
                return m_pattern.IsMatch(fileName);
            }
        }
    }
}
