// Stand-in for TextMeshPro (TMPro): TMP_Text and TextMeshProUGUI holding their text for real, links parsed from the markup, and a plain fixed-advance layout.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A font asset (no glyphs here; only its identity and name matter).</summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>A link found in a text: <c>&lt;link="id"&gt;shown text&lt;/link&gt;</c>.</summary>
    public struct TMP_LinkInfo
    {
        /// <summary>Index of the link's first shown character (markup removed).</summary>
        public int linkTextfirstCharacterIndex;

        /// <summary>Number of shown characters inside the link.</summary>
        public int linkTextLength;

        internal string m_linkId;

        public string GetLinkID()
        {
            return m_linkId ?? string.Empty;
        }
    }

    /// <summary>What the text shows once its markup is read: the characters, lines and links.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    /// <summary>
    /// The base of TextMeshPro's text components. The raw text (markup included) is kept as set;
    /// <see cref="textInfo"/> is read from it: rich-text tags are removed from what is shown,
    /// <c>&lt;br&gt;</c> breaks the line, and <c>&lt;link=...&gt;...&lt;/link&gt;</c> spans become
    /// links. Layout is plain: lines break only at newlines, every character advances
    /// <see cref="k_characterAdvance"/> of the font size and every line is
    /// <see cref="k_lineHeight"/> of it, set from the rect's top-left corner.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Advance of one character, in font sizes.</summary>
        public const float k_characterAdvance = 0.5f;

        /// <summary>Height of one line, in font sizes.</summary>
        public const float k_lineHeight = 1.2f;

        /// <summary>The font size of every text (nothing sets another).</summary>
        private const float k_defaultFontSize = 36f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;

        [System.NonSerialized] private TMP_TextInfo m_textInfo;
        [System.NonSerialized] private string[] m_lines = new string[0];
        [System.NonSerialized] private bool m_textInfoDirty = true;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_text == newText)
                {
                    return;
                }
                m_text = newText;
                m_textInfoDirty = true;
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        /// <summary>The shown characters, lines and links of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfoDirty || m_textInfo == null)
                {
                    ParseText();
                }
                return m_textInfo;
            }
        }

        /// <summary>Width of the longest line.</summary>
        public float preferredWidth
        {
            get
            {
                TMP_TextInfo info = textInfo;
                int longest = 0;
                foreach (string line in m_lines)
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return info.characterCount > 0 ? longest * k_defaultFontSize * k_characterAdvance : 0f;
            }
        }

        /// <summary>Height of all the lines.</summary>
        public float preferredHeight
        {
            get { return textInfo.lineCount * k_defaultFontSize * k_lineHeight; }
        }

        /// <summary>The size the text needs: (preferredWidth, preferredHeight).</summary>
        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        /// <summary>
        /// The shown character at a point in the rect's local space, or -1 when the point is on
        /// no character.
        /// </summary>
        internal int FindCharacterAt(Vector2 localPoint)
        {
            TMP_TextInfo info = textInfo;
            RectTransform rt = rectTransform;
            if (info.characterCount == 0 || rt == null)
            {
                return -1;
            }
            Rect bounds = rt.rect;
            float lineHeight = k_defaultFontSize * k_lineHeight;
            float advance = k_defaultFontSize * k_characterAdvance;
            float fromTop = bounds.yMax - localPoint.y;
            float fromLeft = localPoint.x - bounds.xMin;
            if (fromTop < 0f || fromLeft < 0f)
            {
                return -1;
            }
            int line = (int)(fromTop / lineHeight);
            int column = (int)(fromLeft / advance);
            if (line >= m_lines.Length || column >= m_lines[line].Length)
            {
                return -1;
            }
            int index = 0;
            for (int i = 0; i < line; i++)
            {
                // The line's characters and the newline that ended it.
                index += m_lines[i].Length + 1;
            }
            return index + column;
        }

        private void ParseText()
        {
            StringBuilder shown = new StringBuilder(m_text.Length);
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            Stack<KeyValuePair<string, int>> openLinks = new Stack<KeyValuePair<string, int>>();

            int i = 0;
            while (i < m_text.Length)
            {
                char character = m_text[i];
                if (character == '<')
                {
                    int close = m_text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tag = m_text.Substring(i + 1, close - i - 1);
                        if (IsTag(tag))
                        {
                            ReadTag(tag, shown, links, openLinks);
                            i = close + 1;
                            continue;
                        }
                    }
                }
                shown.Append(character);
                i++;
            }
            while (openLinks.Count > 0)
            {
                AddLink(openLinks.Pop(), shown, links);
            }
            links.Sort((a, b) => a.linkTextfirstCharacterIndex.CompareTo(b.linkTextfirstCharacterIndex));

            string shownText = shown.ToString();
            m_lines = shownText.Length > 0 ? shownText.Split('\n') : new string[0];
            m_textInfo = new TMP_TextInfo
            {
                characterCount = shownText.Length,
                lineCount = m_lines.Length,
                linkCount = links.Count,
                linkInfo = links.ToArray()
            };
            m_textInfoDirty = false;
        }

        /// <summary>A tag is a name (or '/' then a name, or a '#' colour) with no '<' inside.</summary>
        private static bool IsTag(string tag)
        {
            if (tag.Length == 0 || tag.IndexOf('<') >= 0)
            {
                return false;
            }
            char first = tag[0] == '/' && tag.Length > 1 ? tag[1] : tag[0];
            return char.IsLetter(first) || first == '#';
        }

        private void ReadTag(string tag, StringBuilder shown, List<TMP_LinkInfo> links, Stack<KeyValuePair<string, int>> openLinks)
        {
            string lower = tag.Trim().ToLowerInvariant();
            if (lower.StartsWith("link=") || lower == "link")
            {
                int equals = tag.IndexOf('=');
                string id = equals >= 0 ? tag.Substring(equals + 1).Trim().Trim('"', '\'') : string.Empty;
                openLinks.Push(new KeyValuePair<string, int>(id, shown.Length));
            }
            else if (lower == "/link")
            {
                if (openLinks.Count > 0)
                {
                    AddLink(openLinks.Pop(), shown, links);
                }
            }
            else if (lower == "br")
            {
                shown.Append('\n');
            }
        }

        private void AddLink(KeyValuePair<string, int> open, StringBuilder shown, List<TMP_LinkInfo> links)
        {
            int start = open.Value;
            links.Add(new TMP_LinkInfo
            {
                linkTextfirstCharacterIndex = start,
                linkTextLength = shown.Length - start,
                m_linkId = open.Key
            });
        }
    }

    /// <summary>TextMeshPro's UI text component.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// The index (in textInfo.linkInfo) of the link under a screen position, or -1. The point
        /// is mapped into the text's rect (see RectTransformUtility) and looked up in the plain
        /// layout described on <see cref="TMP_Text"/>.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || text.rectTransform == null)
            {
                return -1;
            }
            Vector2 localPoint;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, new Vector2(position.x, position.y), camera, out localPoint))
            {
                return -1;
            }
            int character = text.FindCharacterAt(localPoint);
            if (character < 0)
            {
                return -1;
            }
            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character < link.linkTextfirstCharacterIndex + link.linkTextLength)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
