/*
 * Small shared helpers: writing a log line to the console, reading numbers the same way in every
 * culture, an MD5 hex digest, a check for absolute http or https addresses, and a replace of the
 * first match only.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace TorroVel
{
    public static class Utils
    {
        public static void WriteLog(string title, string message)
        {
            Console.WriteLine(title + ": " + message);
        }

        /// <summary>
        /// Reads a number written with "." as decimal separator whatever the culture; 0 when it
        /// does not parse.
        /// </summary>
        public static float GetFloatValue(string value)
        {
            float result;
            // NumberStyles.Float allows no group separator, so "3.5" gives 3.5 but "3,5" gives 0
            // in any culture.
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static string md5(string value)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(value));
            // Gives 32 lowercase hex digits.
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static bool IsValidURI(string uri)
        {
            Uri result;
            // Relative paths and other schemes such as ftp give false.
            return Uri.TryCreate(uri, UriKind.Absolute, out result) && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Replaces the first occurrence of search only.
        /// </summary>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            // An empty search is found at 0, so replace is put in front of the text.
            int pos = text.IndexOf(search, StringComparison.Ordinal);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
