/*
 * Import data for a light mood volume: parallel lists that pair each exit direction with the top
 * and bottom colours to blend towards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public class LightMoodVolumeImportData : TriggerVolumeImportData
    {
        [System.Serializable]
        public struct LightColours
        {
            public Color m_topColour;
            public Color m_bottomColour;
        }

        public List<Direction> m_directions = new List<Direction>();
        public List<LightColours> m_colours = new List<LightColours>();
    }
}
