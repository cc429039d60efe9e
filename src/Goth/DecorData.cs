/*
 * Holds one decor row, meaning its prefab name, placement type, grind cost and star requirement,
 * parsed from four CSV fields under an id given by the caller. It also lists the decor ids each
 * starting room begins with and tests membership in that list.
 */
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class DecorData
    {
        public enum DecorType
        {
            None,
            Side,
            Middle
        }

        // Public data
        public int m_id { get; private set; }
        public string m_prefabName { get; private set; }
        public DecorType m_decorType { get; private set; }
        public int m_grindCost { get; private set; }
        public int m_starsRequired { get; private set; }

        // Private data
        private const int k_indexPrefab     = 0;
        private const int k_indexDecorType  = 1;
        private const int k_indexGrindCost  = 2;
        private const int k_indexStarsRequirement = 3;

        /// <summary>
        /// Three starting rooms, each with three decor ids; an id may appear in more than one room,
        /// as 36 does here.
        /// </summary>
        public static readonly int[][] startingRoomsDecor = new int[][] { new int[] { 36, 38, 37 }, new int[] { 0, 2, 1 }, new int[] { 34, 35, 36 } };

        // Public methods
        public void Parse(int decorID, string[] data)
        {
            // On a wrong field count the properties keep their defaults, so m_id stays 0 for the
            // caller to key by.
            if (data.Length != 4)
            {
                UnityEngine.Debug.LogError("Invalid decor content data length to parse");
                return;
            }

            m_id        = decorID;
            m_prefabName = data[k_indexPrefab];
            m_decorType = JsonWrapper.AsEnum<DecorType>(data[k_indexDecorType]);
            m_grindCost = ParseUtils.ParseInt(data[k_indexGrindCost]);
            m_starsRequired = ParseUtils.ParseInt(data[k_indexStarsRequirement]);
        }

        /// <summary>
        /// Linear search over every room's ids: 2 returns true (second room) and 3 returns false,
        /// since no room lists it.
        /// </summary>
        public static bool IsStartingDecorIndex(int decorIndex)
        {
            foreach (int[] decorArray in startingRoomsDecor)
            {
                for (int index = 0; index < decorArray.Length; index++)
                {
                    if (decorIndex == decorArray[index])
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
