/*
 * Holds fixed colour tables for mood lighting and a default death cloud colour. The static
 * constructor parses hex strings through ParseUtils.ParseColour into two dictionaries.
 * k_moodLighting is keyed by theme, position and light type joined together, and
 * k_moodLightingLevelSelect maps an integer index to a top and bottom colour pair.
 * GetMoodLighitngColour builds a key and falls back to white when it is absent, while
 * GetSlimeColours reads the two slime entries directly. Both tables are filled before any member
 * of the class is first used.
 */
using CoreFramework;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public static class ColourIdentifiers
    {
        static ColourIdentifiers()
        {
            // Each key is theme, then position, then Top or Bottom, with positions Upper, Mid and
            // Lower. The Slime theme has no position, so its keys are just SlimeTop and
            // SlimeBottom. A repeated key would make the collection initialiser throw and fail the
            // type's initialisation.
            k_moodLighting = new Dictionary<string, Color>
            {
                {"LobbyUpperTop", ParseUtils.ParseColour("#335DA19B")},
                {"LobbyUpperBottom", ParseUtils.ParseColour("#E0FF879B")},
                {"LobbyMidTop", ParseUtils.ParseColour("#0001DA5B")},
                {"LobbyMidBottom", ParseUtils.ParseColour("#BC28B260")},
                {"LobbyLowerTop", ParseUtils.ParseColour("#9500B6A9")},
                {"LobbyLowerBottom", ParseUtils.ParseColour("#2B581D9D")},

                {"HallwayPurpleUpperTop", ParseUtils.ParseColour("#FBFF4088")},
                {"HallwayPurpleUpperBottom", ParseUtils.ParseColour("#F65EF677")},
                {"HallwayPurpleMidTop", ParseUtils.ParseColour("#F5B32B81")},
                {"HallwayPurpleMidBottom", ParseUtils.ParseColour("#42D2EC8B")},
                {"HallwayPurpleLowerTop", ParseUtils.ParseColour("#E4462B96")},
                {"HallwayPurpleLowerBottom", ParseUtils.ParseColour("#7388FD8D")},

                {"HallwayRedUpperTop", ParseUtils.ParseColour("#4C14ACA5")},
                {"HallwayRedUpperBottom", ParseUtils.ParseColour("#DDFF9080")},
                {"HallwayRedMidTop", ParseUtils.ParseColour("#8FB72A5C")},
                {"HallwayRedMidBottom", ParseUtils.ParseColour("#1D2C837D")},
                {"HallwayRedLowerTop", ParseUtils.ParseColour("#2C964AAA")},
                {"HallwayRedLowerBottom", ParseUtils.ParseColour("#4F2476FF")},

                {"BasementUpperTop", ParseUtils.ParseColour("#08CEC6A5")},
                {"BasementUpperBottom", ParseUtils.ParseColour("#7A892C81")},
                {"BasementMidTop", ParseUtils.ParseColour("#808110AD")},
                {"BasementMidBottom", ParseUtils.ParseColour("#7DACEC8A")},
                {"BasementLowerTop", ParseUtils.ParseColour("#FF0C0086")},
                {"BasementLowerBottom", ParseUtils.ParseColour("#E735E7C2")},

                {"KitchenUpperTop", ParseUtils.ParseColour("#FFCD7093")},
                {"KitchenUpperBottom", ParseUtils.ParseColour("#00ABE36C")},
                {"KitchenMidTop", ParseUtils.ParseColour("#4C14ACA5")},
                {"KitchenMidBottom", ParseUtils.ParseColour("#DDFF9080")},
                {"KitchenLowerTop", ParseUtils.ParseColour("#33FF6874")},
                {"KitchenLowerBottom", ParseUtils.ParseColour("#D45EFF82")},

                {"RooftopsUpperTop", ParseUtils.ParseColour("#2B53EA96")},
                {"RooftopsUpperBottom", ParseUtils.ParseColour("#E1FF5A8A")},
                {"RooftopsMidTop", ParseUtils.ParseColour("#FFFF0064")},
                {"RooftopsMidBottom", ParseUtils.ParseColour("#58FFFF8F")},
                {"RooftopsLowerTop", ParseUtils.ParseColour("#FF00D864")},
                {"RooftopsLowerBottom", ParseUtils.ParseColour("#66CA3680")},

                {"SlimeTop", ParseUtils.ParseColour("#001E00FF")},
                {"SlimeBottom", ParseUtils.ParseColour("#8BFD0480")},

                {"MavisUpperTop", ParseUtils.ParseColour("#00FFFF84")},
                {"MavisUpperBottom", ParseUtils.ParseColour("#E000FFCA")},
                {"MavisMidTop", ParseUtils.ParseColour("#22ADFFA5")},
                {"MavisMidBottom", ParseUtils.ParseColour("#FF001280")},
                {"MavisLowerTop", ParseUtils.ParseColour("#FF310084")},
                {"MavisLowerBottom", ParseUtils.ParseColour("#87FF00A7")},

                {"WendyUpperTop", ParseUtils.ParseColour("#FF990098")},
                {"WendyUpperBottom", ParseUtils.ParseColour("#FF2FBB80")},
                {"WendyMidTop", ParseUtils.ParseColour("#4C14ACA5")},
                {"WendyMidBottom", ParseUtils.ParseColour("#FF00ED80")},
                {"WendyLowerTop", ParseUtils.ParseColour("#7D00FF98")},
                {"WendyLowerBottom", ParseUtils.ParseColour("#09FF00B2")},

                {"HankUpperTop", ParseUtils.ParseColour("#00EAFF77")},
                {"HankUpperBottom", ParseUtils.ParseColour("#00EAFF77")},
                {"HankMidTop", ParseUtils.ParseColour("#00FFF4A5")},
                {"HankMidBottom", ParseUtils.ParseColour("#0000FF77")},
                {"HankLowerTop", ParseUtils.ParseColour("#00ABFFA5")},
                {"HankLowerBottom", ParseUtils.ParseColour("#72FF00C5")},

                {"PedroUpperTop", ParseUtils.ParseColour("#FF881C6A")},
                {"PedroUpperBottom", ParseUtils.ParseColour("#FFE300CA")},
                {"PedroMidTop", ParseUtils.ParseColour("#FFCA1C6A")},
                {"PedroMidBottom", ParseUtils.ParseColour("#FF6400CA")},
                {"PedroLowerTop", ParseUtils.ParseColour("#FFF8006A")},
                {"PedroLowerBottom", ParseUtils.ParseColour("#3EFF00CA")}
            };

            // Five top and bottom pairs under keys 0 to 4; indexing with any other key throws
            // KeyNotFoundException.
            k_moodLightingLevelSelect = new Dictionary<int, LightMoodSet>
            {
                {0, new LightMoodSet(ParseUtils.ParseColour("#FF459E82"), ParseUtils.ParseColour("#00ABFF5C"))},
                {1, new LightMoodSet(ParseUtils.ParseColour("#21006782"), ParseUtils.ParseColour("#E6FF0077"))},
                {2, new LightMoodSet(ParseUtils.ParseColour("#8027279A"), ParseUtils.ParseColour("#FFDD228D"))},
                {3, new LightMoodSet(ParseUtils.ParseColour("#78DB187D"), ParseUtils.ParseColour("#9A37D875"))},
                {4, new LightMoodSet(ParseUtils.ParseColour("#FF447E77"), ParseUtils.ParseColour("#0001BC68"))},
            };
        }

        /// <summary>
        /// A value type, so each read from the dictionary hands back a copy of the pair.
        /// </summary>
        public struct LightMoodSet
        {
            public Color m_top;
            public Color m_bottom;

            public LightMoodSet(Color top, Color bottom)
            {
                m_top = top;
                m_bottom = bottom;
            }
        }

        #region DeathCloud
        /// <summary>
        /// The three-component constructor leaves alpha at 1.
        /// </summary>
        public static readonly Color k_deathCloudColorDefault = new Color(0.77f, 0.73f, 0.54f);
        #endregion

        #region Light Mood

        /// <summary>
        /// Matches the theme prefix of the SlimeTop and SlimeBottom keys.
        /// </summary>
        public const string k_slimeTheme = "Slime";

        public static readonly Dictionary<int, LightMoodSet> k_moodLightingLevelSelect;

        public static readonly Dictionary<string, Color> k_moodLighting;
        public static Color GetMoodLighitngColour(string theme, string position, LightType lightType)
        {
            // The enum member's name becomes the key suffix, so only members named Top or Bottom
            // can match an entry.
            var typeString = lightType.ToString();

            Color color = Color.white;

            // Example: theme "Lobby", position "Upper" and a light type printing "Top" give
            // "LobbyUpperTop", which is present. Position "Middle" gives "LobbyMiddleTop", which
            // is not, so white is returned. Matching is case-sensitive, and "Slime" with an empty
            // position reaches the slime entries.
            var key = string.Format("{0}{1}{2}", theme, position, typeString);

            if (k_moodLighting.ContainsKey(key))
            {
                color = k_moodLighting[key];
            }
            return color;
        }

        public static LightMoodVolumeImportData.LightColours GetSlimeColours()
        {
            // Both slime keys are filled by the static constructor, so these direct lookups find
            // their entries; the two colours go into a new LightColours.
            return new LightMoodVolumeImportData.LightColours() { m_topColour = k_moodLighting["SlimeTop"].Copy(), m_bottomColour = k_moodLighting["SlimeBottom"].Copy() };
        }
        #endregion
    }
}
