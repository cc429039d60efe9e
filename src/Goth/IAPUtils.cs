/*
 * IAPUtils holds static lookup tables and helpers that translate between internal pack product
 * ids, lock names and store product ids for each store platform. k_packToLocks is the master list.
 * Its keys are the internal ids that GetInternalProductIds returns, and its values are lock names.
 * ConvertToLiveProductId first turns a lock name back into an internal id through
 * PackToInternalId, then looks that id up in the Google table. ConvertToInternalProductId searches
 * the same table in reverse. The private sale helpers add, strip or test the "_sale" suffix.
 */
using System.Collections.Generic;
using System.Linq;
using CoreFramework;

namespace Goth
{
    public static class IAPUtils
    {
        /// <summary>
        /// Used by the sale helpers. ConvertToNonSaleProductId uses Replace, so it removes every
        /// occurrence of the suffix, not only one at the end.
        /// </summary>
        private const string k_keySaleSuffix = "_sale";
        public const int k_packVersion = 201710230;

        /// <summary>
        /// Only ids in this list make IsConsumableID return false. Every other id, including an
        /// unknown one, counts as consumable.
        /// </summary>
        public static readonly List<string> k_nonConsumablePurchases =
            new List<string>()
            {
                "com.elvetra.goth.noads"
            };

        /// <summary>
        /// Keys are internal product ids and values are lock names. PackToInternalId searches the
        /// values in order and returns the first match, so a lock name listed twice would resolve
        /// to only one pack.
        /// </summary>
        public static readonly Dictionary<string, string> k_packToLocks =
        new Dictionary<string, string>()
        {
            { "com.elvetra.goth.smallpack", "IAPPremium_0" },
            { "com.elvetra.goth.mediumpack", "IAPPremium_1" },
            { "com.elvetra.goth.mediumpack_upsale", "IAPPremium_2" },
            { "com.elvetra.goth.largepack", "IAPPremium_3" },
            { "com.elvetra.goth.whalepack", "IAPPremium_4" },
            { "com.elvetra.goth.starterpack", "IAPPackStarter" },
            { "com.elvetra.goth.specialofferpack", "IAPPackSpecial" },
            { "com.elvetra.goth.noads", "IAPNoAds" },
            { "com.elvetra.goth.heropack", "IAPPackHeroes" }
        };
        
        // mapping the internal product id against the live product id per platform
        public static readonly Dictionary<string, string> k_packToTabTaleiOS =
        new Dictionary<string, string>()
        {
            { "com.elvetra.goth.largepack", "com.norsano.hotel.transylvania.largepack" },
            { "com.elvetra.goth.mediumpack", "com.norsano.hotel.transylvania.mediumpack" },
            { "com.elvetra.goth.mediumpack_upsale", "com.norsano.hotel.transylvania.mediumpackupsale" },
            { "com.elvetra.goth.noads", "com.norsano.hotel.transylvania.noads" },
            { "com.elvetra.goth.smallpack", "com.norsano.hotel.transylvania.smallpack" },
            { "com.elvetra.goth.specialofferpack", "com.norsano.hotel.transylvania.specialofferpack" },
            { "com.elvetra.goth.starterpack", "com.norsano.hotel.transylvania.starterpack" },
            { "com.elvetra.goth.whalepack", "com.norsano.hotel.transylvania.whalepack" },
            { "com.elvetra.goth.heropack", "com.norsano.hotel.transylvania.heropack" }
        };

        /// <summary>
        /// Every conversion method in this class reads this Google table. Its keys match the keys
        /// of k_packToLocks.
        /// </summary>
        public static readonly Dictionary<string, string> k_packToTabTaleGoogle =
        new Dictionary<string, string>()
        {
            { "com.elvetra.goth.largepack", "com.norsano.hotel.transylvania.adventure_largepack" },
            { "com.elvetra.goth.mediumpack", "com.norsano.hotel.transylvania.adventure_mediumpack" },
            { "com.elvetra.goth.mediumpack_upsale", "com.norsano.hotel.transylvania.adventure_mediumpackupsale" },
            { "com.elvetra.goth.noads", "com.norsano.hotel.transylvania.adventure_noads" },
            { "com.elvetra.goth.smallpack", "com.norsano.hotel.transylvania.adventure_smallpack" },
            { "com.elvetra.goth.specialofferpack", "com.norsano.hotel.transylvania.adventure_specialofferpack" },
            { "com.elvetra.goth.starterpack", "com.norsano.hotel.transylvania.adventure_starterpack" },
            { "com.elvetra.goth.whalepack", "com.norsano.hotel.transylvania.adventure_whalepack" },
            { "com.elvetra.goth.heropack", "com.norsano.hotel.transylvania.adventure_heropack" }
        };

        /// <summary>
        /// Same keys as the other store tables, but no method in this class reads it.
        /// </summary>
        public static readonly Dictionary<string, string> k_packToTabTaleAmazon =
        new Dictionary<string, string>()
        {
            { "com.elvetra.goth.largepack", "com.norsano.hoteltransylvaniaamazon_largepack" },
            { "com.elvetra.goth.mediumpack", "com.norsano.hoteltransylvaniaamazon_mediumpack" },
            { "com.elvetra.goth.mediumpack_upsale", "com.norsano.hoteltransylvaniaamazon_mediumpackupsale" },
            { "com.elvetra.goth.noads", "com.norsano.hoteltransylvaniaamazon_noads" },
            { "com.elvetra.goth.smallpack", "com.norsano.hoteltransylvaniaamazon_smallpack" },
            { "com.elvetra.goth.specialofferpack", "com.norsano.hoteltransylvaniaamazon_specialofferpack" },
            { "com.elvetra.goth.starterpack", "com.norsano.hoteltransylvaniaamazon_starterpack" },
            { "com.elvetra.goth.whalepack", "com.norsano.hoteltransylvaniaamazon_whalepack" },
            { "com.elvetra.goth.heropack", string.Empty }
        };

        public static readonly int[] k_iconSortPattern = { -7, 0, 5, 3 };
        public const int k_activePromoSortPatternValue = 6;
        public const int k_inactivePromoSortPatternValue = 2;

        /// <summary>
        /// Copies the keys into a new array, so changes the caller makes to the array do not touch
        /// the table.
        /// </summary>
        public static string[] GetInternalProductIds()
        {
            return k_packToLocks.Keys.ToArray();
        }

        /// <summary>
        /// Does a linear reverse search of the Google table and returns the key of the first
        /// matching value. It returns string.Empty when nothing matches, which includes the case
        /// where an internal id is passed instead of a store id.
        /// </summary>
        public static string ConvertToInternalProductId(string productId)
        {
            foreach (KeyValuePair<string, string> element in k_packToTabTaleGoogle)
            {
                if (element.Value == productId)
                {
                    return element.Key;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// If productId is not a lock name it is returned unchanged. That is what lets
        /// ConvertToLiveProductId accept either a lock name ("IAPPremium_1" becomes the medium
        /// pack's internal id) or an internal id, which passes straight through.
        /// </summary>
        public static string PackToInternalId(string productId)
        {
            foreach (KeyValuePair<string, string> element in k_packToLocks)
            {
                if (element.Value == productId)
                {
                    return element.Key;
                }
            }

            return productId;
        }

        /// <summary>
        /// Gives the Google store id for an internal id, or string.Empty when the id is not a key
        /// in that table.
        /// </summary>
        public static string ConvertToLiveProductIdForced(string productId)
        {
            return k_packToTabTaleGoogle.GetValueOrDefault(productId, string.Empty);
        }

        public static string ConvertToLiveProductId(string productId)
        {
            // Normalising first means a lock name and its internal id both give the same store id
            // in the next step.
            string internalProductId = PackToInternalId(productId);
            internalProductId = ConvertToLiveProductIdForced(internalProductId);
            return internalProductId;
        }

        public static bool IsConsumableID(string productId)
        {
            return k_nonConsumablePurchases.Contains(productId) == false;
        }

        private static string ConvertToNonSaleProductId(string productId)
        {
            return productId.Replace(k_keySaleSuffix, string.Empty);
        }

        private static string ConvertToSaleProductId(string productId)
        {
            return productId + k_keySaleSuffix;
        }

        private static bool IsSaleProductId(string productId)
        {
            // The test goes through the CoreFramework FastEndsWith extension, using the same
            // suffix that the other two helpers add and remove.
            return productId.FastEndsWith(k_keySaleSuffix);
        }
    }
}
