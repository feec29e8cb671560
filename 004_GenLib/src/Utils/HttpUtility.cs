/*
 * URL encoding for query-string values, so library code needs no System.Web: spaces become '+',
 * and every character other than letters, digits and - _ . ! * ( ) is written as %XX of its UTF-8
 * bytes.
 */
using System.Net;

namespace GenLib.Utils
{
    public static class HttpUtility
    {
        /// <summary>
        /// Null gives null.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
