/*
 * Reads an INI file ([Section] headers, key=value lines, ';' or '#' comments) once, when
 * constructed. Section and key names ignore case, as Windows profile files do; keys before the
 * first header belong to the section "". Values are read from the section chosen through Section.
 * A missing or unreadable file reads as empty, so every value falls back to its default. A path
 * given as a "file:" URI (as Assembly.CodeBase gives) is turned into a local path, and on systems
 * that use '/' backslashes are read as separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GenLib.Utils
{
    public class IniReader
    {
        const string LogSource = "IniReader";

        readonly List<string> m_sectionNames = new List<string>();
        readonly Dictionary<string, Dictionary<string, string>> m_sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniReader(string path)
        {
            Section = string.Empty;
            string file = ToLocalPath(path);
            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    Parse(File.ReadAllLines(file));
                }
                else
                {
                    Logger.Warn(LogSource, string.Format("INI file not found: \"{0}\"", file));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(LogSource, string.Format("Unable to read INI file \"{0}\": {1}", file, ex.Message));
            }
        }

        /// <summary>
        /// Section that ReadInteger reads from. Null is taken as "".
        /// </summary>
        public string Section { get; set; }

        /// <summary>
        /// Section names in the order they first appear in the file.
        /// </summary>
        public string[] GetSectionNames()
        {
            return m_sectionNames.ToArray();
        }

        /// <summary>
        /// The key's value in the current section as an integer (decimal, or hex with a "0x"
        /// prefix); defaultValue when the key is missing or not a number.
        /// </summary>
        public int ReadInteger(string key, int defaultValue)
        {
            string text;
            if (!TryGetValue(key, out text)) return defaultValue;

            text = text.Trim();
            int value;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
                return value;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            return defaultValue;
        }

        bool TryGetValue(string key, out string value)
        {
            value = null;
            if (key == null) return false;
            Dictionary<string, string> section;
            return m_sections.TryGetValue(Section ?? string.Empty, out section)
                && section.TryGetValue(key.Trim(), out value);
        }

        void Parse(IEnumerable<string> lines)
        {
            Dictionary<string, string> current = GetOrAddSection(string.Empty, false);
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;

                if (line[0] == '[')
                {
                    int close = line.IndexOf(']');
                    if (close > 0)
                    {
                        current = GetOrAddSection(line.Substring(1, close - 1).Trim(), true);
                    }
                    continue;
                }

                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                {
                    value = value.Substring(1, value.Length - 2);
                }
                // The first occurrence wins, as with GetPrivateProfileString.
                if (!current.ContainsKey(key)) current[key] = value;
            }
        }

        Dictionary<string, string> GetOrAddSection(string name, bool listed)
        {
            Dictionary<string, string> section;
            if (!m_sections.TryGetValue(name, out section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                m_sections[name] = section;
            }
            if (listed && !m_sectionNames.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
            {
                m_sectionNames.Add(name);
            }
            return section;
        }

        static string ToLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            string p = path.Trim();

            if (p.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string rest = p.Substring(5).Replace('\\', '/').TrimStart('/');
                // "C:/dir/file.ini" keeps its drive; anything else is an absolute Unix path.
                p = rest.Length >= 2 && rest[1] == ':' ? rest : "/" + rest;
            }

            if (Path.DirectorySeparatorChar == '/')
                p = p.Replace('\\', '/');
            else
                p = p.Replace('/', Path.DirectorySeparatorChar);
            return p;
        }
    }
}
