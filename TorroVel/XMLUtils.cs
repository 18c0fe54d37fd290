using System;
using System.Globalization;
using System.Xml.Linq;

namespace TorroVel
{
    /// <summary>
    /// Reads attribute values as this code writes them; a missing attribute gives "", false, 0
    /// and DateTime.MinValue.
    /// </summary>
    public static class XMLUtils
    {
        public static string GetStringValue(this XAttribute attr)
        {
            return attr == null ? "" : attr.Value;
        }

        /// <summary>
        /// Booleans are written as "1"/"0" or "true"/"false".
        /// </summary>
        public static bool GetBoolValue(this XAttribute attr)
        {
            string value = GetStringValue(attr).Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static int GetIntValue(this XAttribute attr)
        {
            int result;
            return int.TryParse(GetStringValue(attr), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static float GetFloatValue(this XAttribute attr)
        {
            return Utils.GetFloatValue(GetStringValue(attr));
        }

        /// <summary>
        /// Order dates are written as dd-MM-yyyy; other dates are read in the invariant culture.
        /// </summary>
        public static DateTime GetDateTimeValue(this XAttribute attr)
        {
            string value = GetStringValue(attr);
            DateTime result;
            if (DateTime.TryParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }
    }
}
