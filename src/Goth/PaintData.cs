/*
 * Holds one paint row: primary and secondary colours and grind cost, parsed from three CSV fields
 * under an id given by the caller. Paint 0 is the only starting paint.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class PaintData
    {
        // Public data
        public const int k_paintIndexDefault = 0;

        public int      m_id { get; private set; }
        public Color    m_primaryColour { get; private set; }
        public Color    m_secondaryColour { get; private set; }
        public int      m_grindCost { get; private set; }

        // Private data
        private const int k_indexPrimaryColour      = 0;
        private const int k_indexSecondaryColour    = 1;
        private const int k_indexGrindCost          = 2;

        // Public methods
        public void Parse(int paintID, string[] data)
        {
            // On a wrong field count the properties keep their defaults, including an id of 0.
            if(data.Length != 3)
            {
                Debug.LogError("Invalid paint content data length to parse");
                return;
            }

            m_id                = paintID;
            m_primaryColour     = ParseUtils.ParseColour(data[k_indexPrimaryColour]);
            m_secondaryColour   = ParseUtils.ParseColour(data[k_indexSecondaryColour]);
            m_grindCost         = ParseUtils.ParseInt(data[k_indexGrindCost]);
        }

        /// <summary>
        /// Only the default index 0 counts as a starting paint.
        /// </summary>
        public static bool IsStartingPaintIndex(int paintIndex)
        {
            return paintIndex == k_paintIndexDefault;
        }
    }
}
