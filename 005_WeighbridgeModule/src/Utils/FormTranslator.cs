/*
 * Translates UI text using a JSON object of string tables: one per Form or UserControl, keyed by
 * the control type's full name, plus GLOBAL and REGEXP. LoadDictionary replaces all of the static
 * state; before it runs the tables are empty and text passes through trimmed. A lookup tries the
 * control's table, then GLOBAL, then the REGEXP rewrites. Translate rewrites Text properties down
 * a control tree in place, and the T extension translates one string using the nearest owning
 * form's table.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using GenLib.Utils;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Versioning;

namespace WeighbridgeModule.Utils
{
    static class FormTranslator
    {
        private static readonly string LogSource = "FormTranslator";

        /// <summary>
        /// Inner tables map source text to translated text; LoadDictionary swaps in a new outer
        /// object.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _dictionary = new Dictionary<string, Dictionary<string, string>>();

        private static Dictionary<string, string> _globalDict = null;
        private static readonly string _GLOBAL_DICT = "GLOBAL";

        private static Dictionary<string, string> _regExplDict = null;
        private static readonly string _REGEXP_DICT = "REGEXP";

        static FormTranslator()
        {
            Reset();
        }

        /// <summary>
        /// Keeps the two fields that FindTranslation reads directly non-null.
        /// </summary>
        static void Reset()
        {
            _dictionary.Clear();
            _globalDict = new Dictionary<string, string>();
            _dictionary.Add(_GLOBAL_DICT, _globalDict);
            _regExplDict = new Dictionary<string, string>();
            _dictionary.Add(_REGEXP_DICT, _regExplDict);
            LastError = null;
        }

        static void BuildDebugDictionary()
        {
        }

        public static string LastError
        {
            get;
            private set;
        }

        public static void LoadDictionary(string jsonText)
        {
            // Reset runs first, so an empty text or a failed parse leaves empty tables rather than
            // the previous ones.
            Reset();
            if (string.IsNullOrEmpty(jsonText))
            {
                Logger.Warn(LogSource, "Translation dictionary is empty");
                return;
            }

            try
            {
                _dictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(jsonText);

                // TryGetValue nulls the out field when the key is missing, hence the fresh empty
                // table, which is not added to _dictionary.
                if (!_dictionary.TryGetValue(_GLOBAL_DICT, out _globalDict))
                {
                    _globalDict = new Dictionary<string, string>();
                    Logger.Warn(LogSource, "GLOBAL translation dictionary not found");
                }

                if (!_dictionary.TryGetValue(_REGEXP_DICT, out _regExplDict))
                {
                    _regExplDict = new Dictionary<string, string>();
                    Logger.Warn(LogSource, "REGEXP translation dictionary not found");
                }
                Logger.Info(LogSource, "Dictionary loaded.");
            }
            catch (Exception ex)
            {
                // Failures are reported only through LastError and the log; nothing is thrown.
                LastError = string.Format("Failed to load translation: {0}", ex.Message);
                Logger.Error(LogSource, LastError);
            }
        }

        /// <summary>
        /// Translate text
        /// </summary>
        /// <param name="text"></param>
        /// <param name="control"></param>
        /// <param name="useRegExp"></param>
        /// <returns></returns>
        public static string T(this string text, Control control = null, bool useRegExp = true)
        {
            // With a null control only GLOBAL and REGEXP apply.
            return FindTranslation(text, FindDictionary(control), useRegExp);
        }

        /// <summary>
        /// Only Form and UserControl types own tables; for any other control, or one with no entry,
        /// the search continues at Parent unless recursive is false.
        /// </summary>
        static Dictionary<string, string> FindDictionary(Control control, bool recursive = true)
        {
            if (control == null)
            {
                return null;
            }
            Dictionary<string, string> dict = null;
            if (control is Form || control is UserControl) {
                var key = control.GetType().FullName;
                Logger.Debug(LogSource, string.Format("Translating \"{0}\"", key));

                _dictionary.TryGetValue(key, out dict);
            }

            // Find dict in parent
            if (dict == null && control.Parent != null && recursive)
            {
                dict = FindDictionary(control.Parent);
            }

            return dict;
        }


        private static string FindTranslation(string text, Dictionary<string, string> dict, bool useRegExp = true)
        {
            if (string.IsNullOrWhiteSpace(text)) {
                return text;
            }

            // Keys match the trimmed text, and an untranslated input is returned trimmed, e.g. "
            // Save " gives "Save".
            text = text.Trim();
            string result = null;
            if (dict != null)
            {
                dict.TryGetValue(text, out result);
            }

            if (result == null)
            {
                _globalDict.TryGetValue(text, out result);
            }

            // Apply reg exp
            if (result == null && useRegExp)
            {
                // REGEXP entries apply in dictionary order, case-insensitively, each to the
                // previous entry's output; a pattern that throws is logged and skipped.
                string srcText = text;
                foreach (var entry in _regExplDict)
                {
                    if (string.IsNullOrWhiteSpace(srcText))
                        break;

                    string pattern = entry.Key;
                    string replacement = entry.Value;

                    try
                    {
                        srcText = Regex.Replace(
                            srcText,
                            pattern,
                            (match) =>
                            {
                                // The replacement is returned as literal text, so group references
                                // are not expanded; if the match has any uppercase letter, the
                                // replacement's first letter is capitalised, e.g. pattern abc with
                                // replacement xyz turns Abc into Xyz and abc into xyz.
                                return (match.Value.ToLower() == match.Value || string.IsNullOrEmpty(replacement)) ?
                                        replacement : replacement.Substring(0, 1).ToUpper() + replacement.Substring(1);
                            },
                            RegexOptions.IgnoreCase);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(LogSource,
                            string.Format("Failed to execute reg exp (Text: \"{0}\", Pattern: \"{1}\", Replacement: \"{2}\"): {3}",
                            text, pattern, replacement, ex.Message));
                    }
                }
                // A rewrite counts only if it changed the text.
                if (srcText != text)
                {
                    result = srcText;
                }
            }

            if (result != null)
            {
                Logger.Debug(LogSource, string.Format("-> Replacing \"{0}\" with \"{1}\".", text, result));
            }

            return result ?? text;
        }

        private static void Translate(ListView listView, Dictionary<string, string> dict)
        {
            foreach (ColumnHeader header in listView.Columns)
            {
                header.Text = FindTranslation(header.Text, dict);
            }
        }


        /// <summary>
        /// Uses this control's own table only, else the one passed down; children inherit it, so a
        /// nested UserControl with its own entry switches tables for its subtree.
        /// </summary>
        public static void Translate(Control control, Dictionary<string, string> parentDict = null)
        {
            // Find corresponding Dictionary
            var dict = FindDictionary(control, false) ?? parentDict;

            if (control is TextBox)
            {
                var txtBox = (TextBox)control;
                // Only read-only, non-password text boxes are translated; returning here also
                // skips their children.
                if (txtBox.PasswordChar != '\0' || txtBox.UseSystemPasswordChar || !txtBox.ReadOnly)
                    return;
            }
            else if (control is ListView)
            {
                // Only column headers change; the ListView's Text and children are not visited.
                Translate((ListView)control, dict);
                return;
            }

            control.Text = FindTranslation(control.Text, dict);

            if (control.HasChildren)
            {
                foreach (Control child in control.Controls)
                {
                    Translate(child, dict ?? parentDict);
                }
            }
        }
    }
}
