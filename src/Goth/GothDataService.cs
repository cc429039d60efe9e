/*
 * Loads revive, boost and energy prices once, from the Metadata/GothData JSON resource, when
 * initialisation completes, and serves them through getters. Every key is required through
 * GetValueOrAssert. If the resource is missing, an error is logged and all prices stay at 0.
 */
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

using JsonDictStrO = System.Collections.Generic.Dictionary<string, object>;

namespace Goth
{
	public sealed class GothDataService : Service
	{
		private const string k_filePathServiceData = "Metadata/GothData";

		private const string k_keyReviveCostBase = "ReviveCostBase";
		private const string k_keyReviveCostIncremental = "ReviveCostIncremental";
		private const string k_keyReviveCostMax = "ReviveCostMax";

		private const string k_keyBoostCostHP = "BoostCostHP";
		private const string k_keyBoostCostHoover = "BoostCostHoover";
		private const string k_keyBoostCostSeeker = "BoostCostSeeker";

		private const string k_keyCostEnergy = "EnergyCost";

		private int m_reviveCostBase;
		private int m_reviveCostIncremental;
		private int m_reviveCostMax;

		private int m_boostCostHP;
		private int m_boostCostHoover;
		private int m_boostCostSeeker;
		
		private int m_energyCost;

		public override void OnCompleteInitialisation()
		{
			LoadServiceData();
		}

		/// <summary>
		/// The revive price grows linearly with the number of previous revives and is capped at the
		/// max; for example, base 10, increment 5 and max 30 give 10, 15 and 20 for 0, 1 and 2
		/// revives, and 30 from 4 revives on.
		/// </summary>
		public int GetReviveCost(int numRevives)
		{
			return Mathf.Min(m_reviveCostMax, m_reviveCostBase + m_reviveCostIncremental * numRevives);
		}

		public int GetBoostCost(BoostType boostType)
		{
			// Boost types without a case log an error and cost 0.
			int cost = 0;

			switch (boostType)
			{
				case BoostType.HP: cost = m_boostCostHP; break;
				case BoostType.Hoover: cost = m_boostCostHoover; break;
				case BoostType.Seeker: cost = m_boostCostSeeker; break;
				default: Debug.LogErrorFormat("Unhandled boost type: {0}", boostType); break;
			}

			return cost;
		}

		public int GetEnergyCost()
		{
			return m_energyCost;
		}

		private void LoadServiceData()
		{
			var textAsset = Resources.Load(k_filePathServiceData) as TextAsset;

			if (textAsset == null)
			{
				Debug.LogErrorFormat("Failed to load LevelsService data from '{0}'", k_filePathServiceData);
			}
			else
			{
				var json = JsonWrapper.ParseJsonFromTextAsset(textAsset);
				// The parsed root is treated as a dictionary keyed by the constants above.
				JsonDictStrO jsonDict = JsonWrapper.AsDictionary(json);

				m_reviveCostBase = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyReviveCostBase));
				m_reviveCostIncremental = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyReviveCostIncremental));
				m_reviveCostMax = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyReviveCostMax));

				m_boostCostHP = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyBoostCostHP));
				m_boostCostHoover = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyBoostCostHoover));
				m_boostCostSeeker = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyBoostCostSeeker));
				m_energyCost = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(jsonDict, k_keyCostEnergy));
			}
		}
	}
}
