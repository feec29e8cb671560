/*
 * Messages from worker threads to the screens: Add posts a text under a kind ("gps" carries the
 * latest position text); the screens read the latest text of a kind with Get when they refresh.
 */
using System.Collections.Generic;

namespace GenLib.Threads
{
    public static class tUIMessage
    {
        private static readonly Dictionary<string, string> s_latest = new Dictionary<string, string>();

        public static void Add(string psKind, string psText)
        {
            lock (s_latest)
                s_latest[psKind] = psText;
        }

        /// <summary>
        /// The text last added under the kind, or "" when none was.
        /// </summary>
        public static string Get(string psKind)
        {
            lock (s_latest)
            {
                string s;
                return s_latest.TryGetValue(psKind, out s) ? s : "";
            }
        }
    }
}
