// Stand-in for the Unity engine (UnityEngine): LayerMask and the project's fixed table of layer names.
using System;

namespace UnityEngine
{
    /// <summary>A bit mask of layers. The layer names are a fixed table: the engine's built-in
    /// layers and the layers the game's code names.</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] s_layerNames = BuildLayerNames();

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
        }

        private static string[] BuildLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Platforms";
            names[9] = "Player";
            names[10] = "Enemies";
            names[11] = "OneWayPlatforms";
            names[12] = "MovingPlatforms";
            names[13] = "MovingOneWayPlatforms";
            names[14] = "Collectibles";
            names[15] = "LevelBounds";
            names[16] = "LightMoodVolume";
            names[17] = "ObjectHighlight";
            return names;
        }

        /// <summary>The layer index of the name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_layerNames.Length; i++)
            {
                if (s_layerNames[i] != null && s_layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
