/*
 * Holds one store item's metadata, filled from an already parsed JSON dictionary by Deserialize,
 * and offers static lookups that map boost, player and loot box enums to IAPType and back. Type,
 * TitleID, IconName, RosetteType, ButtonId and HasInfoButton are read through GetValueOrAssert,
 * while Contents and PremiumCost are optional. Each mapping starts from a None value and logs an
 * error when the input matches none of its cases, so callers get None rather than an exception.
 */
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
	public sealed class IAPData : CoreFramework.IMetaDataSerializable, ISerializable
	{
		public enum RosetteType
		{
			None,
			MostPopular,
			BestValue
		}

		/// <summary>
		/// Sentinel left in m_premiumCost when the metadata has no PremiumCost entry.
		/// </summary>
		public const int k_invalidPremiumCost = -1;
		/// <summary>
		/// Icon sprite name per reward type; only these six types have entries, so indexing with
		/// any other type throws KeyNotFoundException.
		/// </summary>
		public static readonly Dictionary<IAPType, string> k_iapTypeSprites = new Dictionary<IAPType, string>
		{
			{
				IAPType.Grind,
				"IconCoin"
			},
			{
				IAPType.Premium,
				"IconGem"
			},
			{
				IAPType.InfiniteEnergy,
				"IconStamina"
			},
			{
				IAPType.BoostHP,
				"IconHeart"
			},
			{
				IAPType.BoostHoover,
				"IconHoover"
			},
			{
				IAPType.BoostSeeker,
				"IconSeeker"
			}
		};

		/// <summary>
		/// Deserialize uses string literals equal to these key constants, so a renamed key has to
		/// be changed in both places.
		/// </summary>
		private const string k_keyIAPType = "Type";

		private const string k_keyTitleID = "TitleID";

		private const string k_keyContents = "Contents";

		private const string k_keyIconName = "IconName";

		private const string k_keyPremiumCost = "PremiumCost";

		private const string k_keyRosetteType = "RosetteType";

		private const string k_keyButtonId = "ButtonId";

		private const string k_keyHasInfoButton = "HasInfoButton";

		/// <summary>
		/// Unlike the other members this is publicly settable, and Deserialize never assigns it, so
		/// the id is set from outside.
		/// </summary>
		public string m_id { get; set; }

		public IAPType m_iapType { get; private set; }

		public string m_titleID { get; private set; }

		/// <summary>
		/// Reward type to amount; after Deserialize it is empty, not null, when Contents is absent.
		/// </summary>
		public Dictionary<IAPType, int> m_contents { get; private set; }

		public string m_iconPrefabName { get; private set; }

		public int m_premiumCost { get; private set; }

		public RosetteType m_rosetteType { get; private set; }

		public string m_buttonId { get; private set; }

		public bool m_hasInfoButton { get; private set; }

		/// <summary>
		/// Only reading is supported: this logs an error and returns null.
		/// </summary>
		public object Serialize()
		{
			Debug.LogError("IAPData should not be serialized");
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = data.AsDictionary();
			m_iapType = dictionary.GetValueOrAssert("Type").AsEnum<IAPType>();
			m_titleID = dictionary.GetValueOrAssert("TitleID").AsString();
			// A new dictionary is made on each call, so deserializing twice replaces the contents
			// instead of merging them.
			m_contents = new Dictionary<IAPType, int>();
			object valueOrDefault = dictionary.GetValueOrDefault("Contents");
			if (valueOrDefault != null)
			{
				Dictionary<string, object> contents = valueOrDefault.AsDictionary();
				if (contents != null)
				{
					foreach (KeyValuePair<string, object> item in contents)
					{
						// Each key must convert to an IAPType, e.g. {"Grind": 500} gives
						// m_contents[IAPType.Grind] = 500; two keys converting to the same type
						// make Add throw.
						IAPType key = item.Key.AsEnum<IAPType>();
						int value = item.Value.AsInt();
						m_contents.Add(key, value);
					}
				}
			}
			m_iconPrefabName = dictionary.GetValueOrAssert("IconName").AsString();
			// A missing PremiumCost falls back to -1 before conversion, so m_premiumCost equals
			// k_invalidPremiumCost.
			m_premiumCost = dictionary.GetValueOrDefault("PremiumCost", k_invalidPremiumCost).AsInt();
			m_rosetteType = dictionary.GetValueOrAssert("RosetteType").AsEnum<RosetteType>();
			m_buttonId = dictionary.GetValueOrAssert("ButtonId").AsString();
			m_hasInfoButton = dictionary.GetValueOrAssert("HasInfoButton").AsBool();
		}

		/// <summary>
		/// Covers Hoover, HP and Seeker; any other boost type yields IAPType.None.
		/// </summary>
		public static IAPType BoostTypeToIAP(BoostType boostType)
		{
			IAPType result = IAPType.None;
			switch (boostType)
			{
			case BoostType.Hoover:
				result = IAPType.BoostHoover;
				break;
			case BoostType.HP:
				result = IAPType.BoostHP;
				break;
			case BoostType.Seeker:
				result = IAPType.BoostSeeker;
				break;
			default:
				Debug.LogErrorFormat("Unhandled boost type: {0}", boostType);
				break;
			}
			return result;
		}

		/// <summary>
		/// Covers the three playable characters; IAPTypeToPlayer below is its inverse for the same
		/// three.
		/// </summary>
		public static IAPType PlayerTypeToIAP(PlayerType playerType)
		{
			IAPType result = IAPType.None;
			switch (playerType)
			{
			case PlayerType.Hank:
				result = IAPType.CharacterHank;
				break;
			case PlayerType.Pedro:
				result = IAPType.CharacterPedro;
				break;
			case PlayerType.Wendy:
				result = IAPType.CharacterWendy;
				break;
			default:
				Debug.LogErrorFormat("Unhandled player type: {0}", playerType);
				break;
			}
			return result;
		}

		public static PlayerType IAPTypeToPlayer(IAPType iapType)
		{
			PlayerType result = PlayerType.None;
			switch (iapType)
			{
			case IAPType.CharacterHank:
				result = PlayerType.Hank;
				break;
			case IAPType.CharacterPedro:
				result = PlayerType.Pedro;
				break;
			case IAPType.CharacterWendy:
				result = PlayerType.Wendy;
				break;
			default:
				Debug.LogErrorFormat("Invalid IAP type: {0}", iapType);
				break;
			}
			return result;
		}

		/// <summary>
		/// Nine loot box items map to IAPType; the names differ only for BoostHealth, which becomes
		/// IAPType.BoostHP.
		/// </summary>
		public static IAPType LootBoxItemToIAP(LootBoxData.LootBoxItem lootBoxItem)
		{
			IAPType result = IAPType.None;
			switch (lootBoxItem)
			{
			case LootBoxData.LootBoxItem.Grind:
				result = IAPType.Grind;
				break;
			case LootBoxData.LootBoxItem.Premium:
				result = IAPType.Premium;
				break;
			case LootBoxData.LootBoxItem.BoostSeeker:
				result = IAPType.BoostSeeker;
				break;
			case LootBoxData.LootBoxItem.BoostHoover:
				result = IAPType.BoostHoover;
				break;
			case LootBoxData.LootBoxItem.BoostHealth:
				result = IAPType.BoostHP;
				break;
			case LootBoxData.LootBoxItem.Energy:
				result = IAPType.Energy;
				break;
			case LootBoxData.LootBoxItem.InfiniteEnergy:
				result = IAPType.InfiniteEnergy;
				break;
			case LootBoxData.LootBoxItem.Key:
				result = IAPType.Key;
				break;
			case LootBoxData.LootBoxItem.Boost:
				result = IAPType.Boost;
				break;
			default:
				Debug.LogErrorFormat("Unhandled loot box item type: {0}", lootBoxItem);
				break;
			}
			return result;
		}
	}
}
