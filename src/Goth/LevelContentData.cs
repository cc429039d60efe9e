/*
 * Holds one level row: zone and level numbers, player type, map id, whether the level has a unique
 * collectible, and platform theme. It is parsed from exactly six CSV fields at fixed positions.
 */
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
    public sealed class LevelContentData
    {
        // Public data
        public int          m_zoneNumber { get; private set; }
        public int          m_levelNumber { get; private set; }
        public PlayerType   m_playerType { get; private set; }
        public string       m_tiledID { get; private set; }
        public bool         m_uniqueCollectible { get; private set; }
        public string       m_platformsTheme { get; private set; }

        // Private data
        private const int k_idZoneNumber            = 0;
        private const int k_idLevelNumber           = 1;
        private const int k_idPlayerType            = 2;
        private const int k_idTiledID               = 3;
        private const int k_idUniqueCollectible     = 4;
        private const int k_idPlatformsTheme        = 5;

        // Public methods
        public void Parse(string[] data)
        {
            // On a wrong field count every property keeps its default, so the level number stays 0
            // and the table keys the entry by 0.
            if(data.Length != 6)
            {
                UnityEngine.Debug.LogError("Invalid level content data length to parse");
                return;
            }

            m_zoneNumber        = ParseUtils.ParseInt(data[k_idZoneNumber]);
            m_levelNumber       = ParseUtils.ParseInt(data[k_idLevelNumber]);
            // The player type column must match a PlayerType name for JsonWrapper to convert it.
            m_playerType        = JsonWrapper.AsEnum<PlayerType>(data[k_idPlayerType]);
            m_tiledID           = data[k_idTiledID];
            m_uniqueCollectible = ParseUtils.ParseBool(data[k_idUniqueCollectible]);
            m_platformsTheme    = data[k_idPlatformsTheme];
        }
    }
}
