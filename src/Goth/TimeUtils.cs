/*
 * Formats a duration in seconds as text with localised unit shorthands from
 * GothLocalisationService, and can wrap each shorthand in a rich-text size tag. GetFormattedTime
 * writes hours and minutes only when they are above zero and always writes seconds.
 * GetFormattedTimeTrimmed writes only the largest unit that is above zero, falling back to
 * seconds. Both build their result in one shared static StringBuilder that is cleared at the start
 * of each call.
 */
using System.Text;

namespace Goth
{
    public static class TimeUtils
    {
        #region Const
        /// <summary>
        /// A letter size of 0 means no size tag, so passing 0 explicitly also gives plain
        /// shorthands.
        /// </summary>
        const int k_invalidLetterSize = 0;
        #endregion

        #region Variables
        static StringBuilder m_stringBuilder = new StringBuilder();
        #endregion

        #region Functions
        public static string GetFormattedTime(float time, int customLetterSize = k_invalidLetterSize)
        {
            // Clears whatever the previous call left in the shared buffer.
            m_stringBuilder.Length = 0;

            // Hours are not wrapped at a day, minutes are total minutes mod 60, and seconds are
            // the floored remainder. For example, 3725.7 gives 1 hour, 62 mod 60 = 2 minutes and 5
            // seconds.
            int hours = UnityEngine.Mathf.FloorToInt(time / 3600f);
            int minutes = UnityEngine.Mathf.FloorToInt(time / 60f);
            minutes = minutes % 60;
            int seconds = UnityEngine.Mathf.FloorToInt(time % 60f);
            if (hours > 0)
            {
                // Single digits are padded to two, so 1 hour prints as 01; 100 hours or more print
                // every digit.
                if (hours < 10)
                {
                    m_stringBuilder.Append("0");
                }
                m_stringBuilder.Append(hours);
                // With a size such as 25, the shorthand is wrapped in size tags and followed by a
                // space. Without a size there is no space, so the units run together.
                if (customLetterSize != k_invalidLetterSize)
                {
                    m_stringBuilder.Append("<size=");
                    m_stringBuilder.Append(customLetterSize);
                    m_stringBuilder.Append(">");
                    m_stringBuilder.Append(GothLocalisationService.ShorthandHours);
                    m_stringBuilder.Append("</size> ");
                }
                else
                {
                    m_stringBuilder.Append(GothLocalisationService.ShorthandHours);
                }
            }
            if (minutes > 0)
            {
                if (minutes < 10)
                {
                    m_stringBuilder.Append("0");
                }
                m_stringBuilder.Append(minutes);
                if (customLetterSize != k_invalidLetterSize)
                {
                    m_stringBuilder.Append("<size=");
                    m_stringBuilder.Append(customLetterSize);
                    m_stringBuilder.Append(">");
                    m_stringBuilder.Append(GothLocalisationService.ShorthandMinutes);
                    m_stringBuilder.Append("</size> ");
                }
                else
                {
                    m_stringBuilder.Append(GothLocalisationService.ShorthandMinutes);
                }
            }
            // Seconds are always written, padded to two digits and without a trailing space. For
            // example, 65 gives 01 with the minute shorthand, then 05 with the second shorthand; 0
            // gives 00 with the second shorthand.
            if (seconds < 10)
            {
                m_stringBuilder.Append("0");
            }
            m_stringBuilder.Append(seconds);
            if (customLetterSize != k_invalidLetterSize)
            {
                m_stringBuilder.Append("<size=");
                m_stringBuilder.Append(customLetterSize);
                m_stringBuilder.Append(">");
                m_stringBuilder.Append(GothLocalisationService.ShorthandSeconds);
                m_stringBuilder.Append("</size>");
            }
            else
            {
                m_stringBuilder.Append(GothLocalisationService.ShorthandSeconds);
            }

            return m_stringBuilder.ToString();
        }

        /// <summary>
        /// Shows only the largest unit above zero: 3725 gives 01 with the hour shorthand, 125 gives
        /// 02 with the minute shorthand, and 45 gives 45 with the second shorthand.
        /// </summary>
        public static string GetFormattedTimeTrimmed(float time, int customLetterSize = k_invalidLetterSize)
        {
            m_stringBuilder.Length = 0;

            int hours = UnityEngine.Mathf.FloorToInt(time / 3600f);
            int minutes = UnityEngine.Mathf.FloorToInt(time / 60f);
            minutes = minutes % 60;
            int seconds = UnityEngine.Mathf.FloorToInt(time % 60f);
            if (hours > 0)
            {
                if (hours < 10)
                {
                    m_stringBuilder.Append("0");
                }
                m_stringBuilder.Append(hours);
                // Same size-tag handling as in GetFormattedTime, including the trailing space
                // after the tag.
                if (customLetterSize != k_invalidLetterSize)
                {
                    m_stringBuilder.Append("<size=");
                    m_stringBuilder.Append(customLetterSize);
                    m_stringBuilder.Append(">");
                    m_stringBuilder.Append(GothLocalisationService.ShorthandHours);
                    m_stringBuilder.Append("</size> ");
                }
                else
                {
                    m_stringBuilder.Append(GothLocalisationService.ShorthandHours);
                }
            }
            else if (minutes > 0)
            {
                if (minutes < 10)
                {
                    m_stringBuilder.Append("0");
                }
                m_stringBuilder.Append(minutes);
                if (customLetterSize != k_invalidLetterSize)
                {
                    m_stringBuilder.Append("<size=");
                    m_stringBuilder.Append(customLetterSize);
                    m_stringBuilder.Append(">");
                    m_stringBuilder.Append(GothLocalisationService.ShorthandMinutes);
                    m_stringBuilder.Append("</size> ");
                }
                else
                {
                    m_stringBuilder.Append(GothLocalisationService.ShorthandMinutes);
                }
            }
            else
            {
                // Seconds appear only when both hours and minutes are zero, so anything under a
                // minute shows here, and 0 gives 00.
                if (seconds < 10)
                {
                    m_stringBuilder.Append("0");
                }
                m_stringBuilder.Append(seconds);
                if (customLetterSize != k_invalidLetterSize)
                {
                    m_stringBuilder.Append("<size=");
                    m_stringBuilder.Append(customLetterSize);
                    m_stringBuilder.Append(">");
                    m_stringBuilder.Append(GothLocalisationService.ShorthandSeconds);
                    m_stringBuilder.Append("</size>");
                }
                else
                {
                    m_stringBuilder.Append(GothLocalisationService.ShorthandSeconds);
                }
            }

            return m_stringBuilder.ToString();
        }
        #endregion
    }
}
