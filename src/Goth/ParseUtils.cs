using System.Globalization;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Reads the text fields of the CSV tables and colour tables: colours, whole numbers and
    /// flags. A field that cannot be read is logged as an error and gives the type's fallback
    /// (white, 0, false), so one bad cell does not stop the rest of the table.
    /// </summary>
    public static class ParseUtils
    {
        #region Functions
        /// <summary>
        /// A colour from hexadecimal text, "#RRGGBBAA" or "#RRGGBB" (alpha 1), read as
        /// JsonWrapper.AsColor reads it; for example "#FF000080" is red at half alpha. Anything
        /// else is logged and gives white.
        /// </summary>
        public static Color ParseColour(string text)
        {
            return text.AsColor();
        }

        /// <summary>
        /// A whole number in invariant culture, surrounding spaces allowed (" 12" gives 12).
        /// Anything else is logged and gives 0.
        /// </summary>
        public static int ParseInt(string text)
        {
            int value;
            if (text == null || !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                Debug.LogErrorFormat("ParseUtils: '{0}' is not a whole number", text);
                return 0;
            }
            return value;
        }

        /// <summary>
        /// A flag: "true"/"false" in any case (spreadsheets export "TRUE"/"FALSE"), or "1"/"0";
        /// surrounding spaces allowed. Anything else is logged and gives false.
        /// </summary>
        public static bool ParseBool(string text)
        {
            string trimmed = text == null ? string.Empty : text.Trim();

            bool value;
            if (bool.TryParse(trimmed, out value))
            {
                return value;
            }
            if (trimmed == "1")
            {
                return true;
            }
            if (trimmed == "0")
            {
                return false;
            }

            Debug.LogErrorFormat("ParseUtils: '{0}' is not a flag; expected true or false", text);
            return false;
        }
        #endregion
    }
}
