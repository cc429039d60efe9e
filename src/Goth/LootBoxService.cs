/*
 * Grants loot box rewards and tracks the timed box's cooldown. Each Reward method looks up a
 * LootBoxData by key and draws a random item. RewardLootBoxItem deposits it into the player bank,
 * and most methods then log analytics and push the loot box dialog. Claiming the timed box sets an
 * end time of UTC now plus m_regenPeriod and saves it to an encrypted JSON file. ServiceUpdate
 * clears the regenerating flag once that time passes. Load reads the save and then the Resources
 * metadata holding the regen period and box costs. Initialise runs once after all save data has
 * loaded.
 */
using CoreFramework;
using CoreFramework.Json;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Goth
{
	public sealed class LootBoxService : Service, ISavable, ISerializable
	{
		/// <summary>
		/// Keys looked up in LootBoxDataLoader, one per box kind.
		/// </summary>
		const string k_keyLootBoxRenovation = "LootBoxRenovation";
		const string k_keyLootBoxTutorial = "LootBoxTutorial";
		public const string k_keyLootBoxTimed = "LootBoxTimed";
		public const string k_keyLootBoxKey = "LootBoxKeys";
		public const string k_keyLootBoxPremium = "LootBoxPremium";
		public const string k_keyDailyReward = "DailyReward";

		const string k_filePathSaveData = "LootBoxData.json";
		const string k_filePathServiceData = "Metadata/LootBoxServiceData";
		const string k_keyRegenerating = "RegeneratingTimedLootBox";
		const string k_keyKeyBoxCost = "KeyBoxCost";
		const string k_keyPremiumBoxCost = "PremiumBoxCost";

		/// <summary>
		/// Save key under which m_timeRegenEnd is stored.
		/// </summary>
		const string k_keyTimeRegenEndTime = "TimeRegenStarted";
		const string k_keyRegenPeriod = "RegenPeriod";

		/// <summary>
		/// Fallback regen period in seconds (one minute), used only when the metadata asset is
		/// missing.
		/// </summary>
		const int k_defaultRegenPeriod = 60;
		const int k_defaultPremiumCost = 5;
		const int k_defaultKeyCost = 1;

		/// <summary>
		/// The save file is both read and written encrypted.
		/// </summary>
		const bool k_encrypted = true;

		/// <summary>
		/// True from a timed box claim until ServiceUpdate sees UTC now reach m_timeRegenEnd.
		/// </summary>
		bool m_regenerating = false;
		DateTime m_timeRegenEnd = DateTime.MinValue;

		public int m_premiumCost { get; private set; }
		public int m_keyCost { get; private set; }

		/// <summary>
		/// Set by LoadServiceData; RewardTimedLootBox adds it to the current time, so Load must
		/// have run before a timed box is claimed.
		/// </summary>
		TimeSpan m_regenPeriod = TimeSpan.MinValue;

		LootBoxDataLoader m_dataLoader = null;
		BankService m_bankService = null;
		GothDialogService m_dialogService = null;
		SaveDataService m_saveDataService = null;
		TimeService m_timeService = null;
		AnalyticsService m_analyticsService;
		/// <summary>
		/// Not serialized, so the daily dialog is pushed at most once per service instance; later
		/// calls still deposit the reward.
		/// </summary>
		bool dailyRewardPushed;

		public LootBoxService()
		{
			// Registers this ISavable with SaveDataService.
			RegisterSavable();
		}

		public override void OnCompleteInitialisation()
		{
			m_dataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LootBoxData>() as LootBoxDataLoader;
			m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			m_bankService = GlobalDirector.Service<BankService>();
			m_timeService = GlobalDirector.Service<TimeService>();
			m_saveDataService = GlobalDirector.Service<SaveDataService>();
			// Initialise is deferred until every savable has loaded, because it depends on the
			// restored m_regenerating value.
			m_saveDataService.OnAllDataLoaded += Initialise;
			m_analyticsService = GlobalDirector.Service<AnalyticsService>();
		}

		public override void ServiceUpdate()
		{
			if (m_regenerating)
			{
				// Regeneration ends once UTC now reaches the stored end time.
				m_regenerating = m_timeService.GetUTCNow() < m_timeRegenEnd;
			}

			base.ServiceUpdate();
		}

		/// <summary>
		/// The item is deposited before the dialog is pushed, and onDismiss is forwarded to the
		/// dialog service. The achievement event reports Grind and Premium as virtual currencies
		/// and every other item type as a transaction item.
		/// </summary>
		public void RewardRenovationLootBox(Action onDismiss = null)
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyLootBoxRenovation);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);
			m_dialogService.PushLootBoxDialog(data, randomItem, onDismiss);

			// Analytics
			List<object> itemList = new List<object>();
			List<object> virtualCurrencyList = new List<object>();

			switch (randomItem.m_itemType)
			{
				case LootBoxData.LootBoxItem.Grind:
					virtualCurrencyList.Add(AnalyticsUtils.CreateVirtualCurrencyItem("softcurrency", "GRIND", randomItem.m_count));
					break;
				case LootBoxData.LootBoxItem.Premium:
					virtualCurrencyList.Add(AnalyticsUtils.CreateVirtualCurrencyItem("hardcurrency", "PREMIUM", randomItem.m_count));
					break;
				default:
					string itemName = AnalyticsUtils.GetItemName(randomItem.m_itemType, randomItem.m_count);
					itemList.Add(AnalyticsUtils.CreateTransactionItem(itemName, itemName, randomItem.m_count));
					break;
			}

			// Payload shape: reward → { rewardName, rewardProducts → { items, virtualCurrencies }
			// }; one of the two lists is always empty.
			JsonDictionary rewardProducts = new JsonDictionary
			{
				{ "rewardName", "hotelRenovationLootBox" },
				{ "rewardProducts", new JsonDictionary
					{
						{ "items", itemList },
						{ "virtualCurrencies", virtualCurrencyList }
					}
				}
			};

			JsonDictionary reward = new JsonDictionary
			{
				{ "reward", rewardProducts }
			};

			m_analyticsService.LogParameter("achievementID", "hotelRenovationLootBox");
			m_analyticsService.LogParameter("achievementName", "hotelRenovationLootBox");
			m_analyticsService.LogParameter("missionID", "NA");
			m_analyticsService.LogParameter("missionName", "hotelRenovationLootBox");
			m_analyticsService.LogParameter("impressionTrigger", "click");
			m_analyticsService.LogParameter("locationSource", "hotelRenovationLootBox");
			m_analyticsService.LogEvent("achievement", reward);
		}

		/// <summary>
		/// Deposits and shows the reward without logging analytics or saving.
		/// </summary>
		public void RewardTutorialLootBox()
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyLootBoxTutorial);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);
			m_dialogService.PushLootBoxDialog(data, randomItem);
		}

		/// <summary>
		/// Starts the cooldown after the dialog is pushed and saves at once. Example: with a 60 s
		/// period claimed at time T, IsTimeBoxReady stays false until ServiceUpdate runs at or
		/// after T+60 s.
		/// </summary>
		public void RewardTimedLootBox()
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyLootBoxTimed);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);

			m_analyticsService.LogParameter("impressionTrigger", "click");
			m_analyticsService.LogParameter("missionName", "lootBox");

			string itemName = AnalyticsUtils.GetItemName(randomItem.m_itemType, randomItem.m_count);
			string transactionId = "collect";
			string itemId = "adLootbox";
			Dictionary<string, object> transactionDetail = new Dictionary<string, object>
			{
				{ "items", new List<object>
					{ 
						AnalyticsUtils.CreateTransactionItem(itemName, itemId, m_keyCost)
					}
				}
			};
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			m_analyticsService.LogTransaction(transactionId, transactionDetail, parameters, null, "TRADE");

			m_dialogService.PushLootBoxDialog(data, randomItem);
			m_regenerating = true;
			m_timeRegenEnd = m_timeService.GetUTCNow() + m_regenPeriod;
			Save();
		}

		/// <summary>
		/// Every call deposits and saves, but only the first call per instance shows the dialog.
		/// </summary>
		public void RewardDaily()
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyDailyReward);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);

			if (!dailyRewardPushed)
			{
				dailyRewardPushed = true;
				m_dialogService.PushLootBoxDialog(data, randomItem);
			}

			Save();
		}

		/// <summary>
		/// Logs a "use" transaction that reports m_keyCost keys spent and the drawn item gained.
		/// </summary>
		public void RewardKeyLootBox()
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyLootBoxKey);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);

			m_analyticsService.LogParameter("impressionTrigger", "click");
			m_analyticsService.LogParameter("missionName", "lootBox");

			string transactionId = "keyLootbox";
			Dictionary<string, object> virtualCurrency = new Dictionary<string, object>
			{
				{ "virtualCurrencies", new List<object>
					{
						AnalyticsUtils.CreateVirtualCurrencyItem("key", "PREMIUM_GRIND", m_keyCost)
					}
				}
			};
			Dictionary<string, object> transactionDetail = new Dictionary<string, object>
			{
				{ "items", new List<object>
					{
						AnalyticsUtils.CreateTransactionItem(AnalyticsUtils.GetItemName(randomItem.m_itemType, randomItem.m_count), transactionId, randomItem.m_count)
					}
				}
			};

			m_analyticsService.LogTransaction("use", transactionDetail, virtualCurrency, null, "TRADE");

			m_dialogService.PushLootBoxDialog(data, randomItem);
		}

		/// <summary>
		/// Same flow as the key box, but the spent currency is reported as m_premiumCost hard
		/// currency.
		/// </summary>
		public void RewardPremiumLootBox()
		{
			LootBoxData data = m_dataLoader.GetItem(k_keyLootBoxPremium);
			LootBoxContentsData randomItem = data.GetRandomizedItem();

			RewardLootBoxItem(randomItem);

			m_analyticsService.LogParameter("impressionTrigger", "click");
			m_analyticsService.LogParameter("missionName", "lootBox");

			string transactionId = "premiumLootbox";
			Dictionary<string, object> virtualCurrency = new Dictionary<string, object>
			{
				{ "virtualCurrencies", new List<object>
					{
						AnalyticsUtils.CreateVirtualCurrencyItem("hardcurrency", "PREMIUM", m_premiumCost)
					}
				}
			};
			Dictionary<string, object> transactionDetail = new Dictionary<string, object>
			{
				{ "items", new List<object>
					{
						AnalyticsUtils.CreateTransactionItem(AnalyticsUtils.GetItemName(randomItem.m_itemType, randomItem.m_count), transactionId, randomItem.m_count)
					}
				}
			};

			m_analyticsService.LogTransaction("use", transactionDetail, virtualCurrency, null, "TRADE");

			m_dialogService.PushLootBoxDialog(data, randomItem);
		}

		/// <summary>
		/// Reads only the flag, which ServiceUpdate refreshes, so readiness can lag the end time by
		/// up to one update.
		/// </summary>
		public bool IsTimeBoxReady()
		{
			return !m_regenerating;
		}

		/// <summary>
		/// Remaining cooldown, clamped at zero and zero when not regenerating. Example: end T+60 s
		/// and now T+45 s gives 15 s.
		/// </summary>
		public TimeSpan GetNextRefreshTime()
		{
			TimeSpan nextRefreshTime = TimeSpan.Zero;
			if (m_regenerating)
			{
				nextRefreshTime = m_timeRegenEnd - m_timeService.GetUTCNow();
				if (nextRefreshTime < TimeSpan.Zero)
				{
					nextRefreshTime = TimeSpan.Zero;
				}
			}

			return nextRefreshTime;
		}

		/// <summary>
		/// Returns whether a save file existed; service metadata is loaded in both cases.
		/// </summary>
		public bool Load()
		{
			bool fileLoaded = false;

			if (FileSystem.DoesFileExist(k_filePathSaveData, FileSystem.Location.Persistent))
			{
				var data = JsonWrapper.ParseJsonFile(k_filePathSaveData, k_encrypted);
				Deserialize(data);

				fileLoaded = true;
			}

			LoadServiceData();
			return fileLoaded;
		}

		/// <summary>
		/// immediate is passed straight through to SaveDataService.Save.
		/// </summary>
		public void Save(bool immediate = false)
		{
			object serialized = Serialize();
			var data = serialized as Dictionary<string, object>;
			GlobalDirector.Service<SaveDataService>().Save(k_filePathSaveData, data, immediate, k_encrypted);
		}

		public void RegisterSavable()
		{
			GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
		}

		/// <summary>
		/// Nothing to set here: the field initialisers and Initialise supply the starting state.
		/// </summary>
		public void LoadDefaultData()
		{
		}

		public string GetRelativeFilePath()
		{
			return k_filePathSaveData;
		}

		/// <summary>
		/// The end time is written as a UTC XML date string so Deserialize can parse it back with
		/// the same mode.
		/// </summary>
		public object Serialize()
		{
			var data = new JsonDictionary
			{
				{ k_keyRegenerating, m_regenerating },
				{ k_keyTimeRegenEndTime, XmlConvert.ToString(m_timeRegenEnd, XmlDateTimeSerializationMode.Utc) }
			};

			return data;
		}

		public void Deserialize(object data)
		{
			// Both keys are required; GetValueOrAssert is used for each.
			var jsonContents = JsonWrapper.AsDictionary(data);
			m_regenerating = JsonWrapper.AsBool(JsonWrapper.GetValueOrAssert(jsonContents, k_keyRegenerating));
			m_timeRegenEnd = XmlConvert.ToDateTime(JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(jsonContents, k_keyTimeRegenEndTime)), XmlDateTimeSerializationMode.Utc);
		}

		void Initialise()
		{
			// Unsubscribes so this runs only once. Without a restored cooldown, the end time is
			// moved from DateTime.MinValue to the current UTC time.
			m_saveDataService.OnAllDataLoaded -= Initialise;
			if (!m_regenerating)
			{
				m_timeRegenEnd = m_timeService.GetUTCNow();
			}
		}

		/// <summary>
		/// Deposits into the "DefaultPlayerBank" account; boost balances are keyed by BoostType
		/// names. InfiniteEnergy passes its count to EnergyService.SetInfiniteEnergyEnd instead of
		/// depositing, and an unlisted type only logs an error and grants nothing.
		/// </summary>
		void RewardLootBoxItem(LootBoxContentsData item)
		{
			BankAccount playerAccount = m_bankService.GetAccount("DefaultPlayerBank");

			switch (item.m_itemType)
			{
				case LootBoxData.LootBoxItem.Grind:
					playerAccount.Deposit("Grind", item.m_count);
					break;
				case LootBoxData.LootBoxItem.Premium:
					playerAccount.Deposit("Premium", item.m_count);
					break;
				case LootBoxData.LootBoxItem.BoostHealth:
					playerAccount.Deposit(BoostType.HP.ToString(), item.m_count);
					break;
				case LootBoxData.LootBoxItem.BoostHoover:
					playerAccount.Deposit(BoostType.Hoover.ToString(), item.m_count);
					break;
				case LootBoxData.LootBoxItem.BoostSeeker:
					playerAccount.Deposit(BoostType.Seeker.ToString(), item.m_count);
					break;
				case LootBoxData.LootBoxItem.Energy:
					playerAccount.Deposit("Energy", item.m_count);
					break;
				case LootBoxData.LootBoxItem.InfiniteEnergy:
					EnergyService energyService = GlobalDirector.Service<EnergyService>();
					energyService.SetInfiniteEnergyEnd(item.m_count);
					break;
				case LootBoxData.LootBoxItem.Key:
					playerAccount.Deposit("LootBoxKey", item.m_count);
					break;
				default:
					Debug.LogErrorFormat("Unhandled loot box reward item: {0}", item.m_itemType);
					break;
			}
		}

		void LoadServiceData()
		{
			// If the asset is missing, an error is logged and all three values fall back to
			// defaults. Otherwise RegenPeriod (in seconds) is required, while the two costs fall
			// back when absent; for example, RegenPeriod 3600 gives a one-hour cooldown.
			TextAsset serviceDataFil = Resources.Load(k_filePathServiceData) as TextAsset;
			if (serviceDataFil == null)
			{
				Debug.LogErrorFormat("Failed to load LootBoxService data from '{0}'", k_filePathServiceData);
				//Set Defaults
				m_regenPeriod = new TimeSpan(0, 0, k_defaultRegenPeriod);
				m_premiumCost = k_defaultPremiumCost;
				m_keyCost = k_defaultKeyCost;
			}
			else
			{
				object serviceData = JsonWrapper.ParseJsonFromTextAsset(serviceDataFil);
				var serviceDataDict = JsonWrapper.AsDictionary(serviceData);

				int reigenPeriodInSeconds = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(serviceDataDict, k_keyRegenPeriod));
				m_regenPeriod = new TimeSpan(0, 0, reigenPeriodInSeconds);
				m_premiumCost = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(serviceDataDict, k_keyPremiumBoxCost, k_defaultPremiumCost));
				m_keyCost = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(serviceDataDict, k_keyKeyBoxCost, k_defaultKeyCost));
			}
		}
	}
}
