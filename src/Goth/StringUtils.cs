using System;
using CoreFramework;

namespace Goth
{
    /// <summary>
    /// Helpers that fill, test and format strings, callable as extension methods or statically.
    /// </summary>
    public static class StringUtils
    {
        #region Const
        private const string k_tokenStart = "{";
        private const string k_tokenEnd = "}";
        #endregion

        #region Functions
        /// <summary>
        /// Replaces every "{token}" in the text with the value's text, so localised strings with
        /// numbered gaps can be filled one by one: "Collect {0} {1}".Inject("0", 5) gives
        /// "Collect 5 {1}". A null value leaves the gap empty; text without the token comes back
        /// unchanged, and a null text stays null.
        /// </summary>
        public static string Inject(this string text, string token, object value)
        {
            if (text == null || token == null)
            {
                return text;
            }

            string valueText = value == null ? string.Empty : value.ToString();
            return text.Replace(k_tokenStart + token + k_tokenEnd, valueText);
        }

        /// <summary>
        /// An ordinal (character by character, culture-free) EndsWith, false when either string
        /// is null; every string ends with "".
        /// </summary>
        public static bool FastEndsWith(this string text, string suffix)
        {
            return text != null && suffix != null && text.EndsWith(suffix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The amount with its digits grouped, as TextUtils.GetFormattedCurrencyString writes it
        /// (1234567 gives "1,234,567" under en-US).
        /// </summary>
        public static string GetFormattedCurrencyString(this int amount)
        {
            return TextUtils.GetFormattedCurrencyString(amount);
        }
        #endregion
    }
}
