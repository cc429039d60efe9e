/*
 * String helpers for currency display and for writing rich-text sprite tags into a StringBuilder.
 */
using System.Text;

namespace CoreFramework
{
    public static class TextUtils 
    {
        public static string GetFormattedCurrencyString(int amount) 
        {
            // N0 uses the current culture's group separator and no decimals, e.g. 1234567 becomes
            // "1,234,567" under an English culture.
            return amount.ToString("N0");
        }

        /// <summary>
        /// Appends &lt;sprite="atlas" name="sprite"&gt; with both names placed between the quotes
        /// as given.
        /// </summary>
        public static void AppendSprite(this StringBuilder stringBuilder, string atlasName, string spriteName) 
        {
            stringBuilder.Append("<sprite=\"");
            stringBuilder.Append(atlasName);
            stringBuilder.Append("\" name=\"");
            stringBuilder.Append(spriteName);
            stringBuilder.Append("\">");
        }
    }
}
