using System;
using System.Collections.Generic;
using System.Xml;
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Energy is the "Energy" currency of the player's bank account (DefaultPlayerBank). Levels
	/// spend it; it comes back over time, one unit per regeneration period, up to the maximum. The
	/// maximum (EnergyConfig.GetEnergyCap, chosen by the player's A/B group) and the period
	/// (EnergyConfig.GetEnergyRefillRate, in seconds) come from EnergyConfig; the maximum is written
	/// into the bank account, where the UI, the store and the debug menu read it.
	///
	/// Regeneration starts when the balance falls below the maximum (a withdrawal heard through the
	/// bank's currency listener) and stops when it is back at the maximum. Energy can also be made
	/// infinite until an end time (store purchase, loot box, debug menu); the game does not spend
	/// energy while it is infinite, and regeneration carries on underneath.
	///
	/// The regeneration start and the infinite end are real UTC times, saved to an encrypted file
	/// ("EnergyData.json"), so time spent with the game closed still regenerates energy: the units
	/// due are deposited once all save data has been loaded.
	/// </summary>
	public abstract class EnergyService : Service, ISavable, ISerializable
	{
		#region Constants
		protected const string k_currencyEnergy = "Energy";

		private const string k_accountID = BankService.k_defaultAccountID;

		private const string k_filePath = "EnergyData.json";
		/// <summary>
		/// Encrypted like the other player saves, so the file cannot simply be edited for energy.
		/// </summary>
		private const bool k_encrypted = true;

		private const string k_keyRegenerating = "Regenerating";
		private const string k_keyRegenerationStarted = "RegenerationStarted";
		private const string k_keyInfiniteEnergyEnd = "InfiniteEnergyEnd";
		#endregion

		#region Fields
		protected BankService m_bankService = null;

		private TimeService m_timeService = null;
		private SaveDataService m_saveDataService = null;
		private BankAccount m_account = null;

		/// <summary>
		/// True while the balance is below the maximum and a unit is on its way.
		/// </summary>
		private bool m_regenerating = false;
		/// <summary>
		/// UTC time the unit now regenerating started; it is due one period later.
		/// </summary>
		private DateTime m_timeRegenerationStart = DateTime.MinValue;
		/// <summary>
		/// UTC time infinite energy ends; in the past (MinValue by default) when energy is finite.
		/// </summary>
		private DateTime m_timeInfiniteEnergyEnd = DateTime.MinValue;

		/// <summary>
		/// Set once the saved (or default) state has been read. Before that nothing is saved, so a
		/// save on pause before loading cannot overwrite the player's file with empty state.
		/// </summary>
		private bool m_stateLoaded = false;
		/// <summary>
		/// Set once all save data (the bank's included) has been loaded. Until then balance changes
		/// are the bank loading, not the player spending, and regeneration does not run.
		/// </summary>
		private bool m_ready = false;
		#endregion

		#region Initialisers
		protected EnergyService()
		{
			RegisterSavable();
		}
		#endregion

		#region Properties
		/// <summary>
		/// True while energy is below the maximum and coming back over time. False while energy is
		/// infinite, when the infinite countdown is the one to show.
		/// </summary>
		public bool Regenerating
		{
			get
			{
				return m_regenerating && !IsInfinite();
			}
		}
		#endregion

		#region Service Overrides
		public override void OnCompleteInitialisation()
		{
			m_bankService = GlobalDirector.Service<BankService>();
			m_timeService = GlobalDirector.Service<TimeService>();
			m_saveDataService = GlobalDirector.Service<SaveDataService>();

			m_account = m_bankService.GetAccount(k_accountID);
			m_account.AddCurrencyListener(k_currencyEnergy, OnEnergyBalanceChanged);

			// Regeneration catches up only after every savable has loaded, so the bank's balance
			// and this service's times are both the saved ones.
			m_saveDataService.OnAllDataLoaded += OnAllDataLoaded;
		}

		public override void OnUnregister()
		{
			if (m_account != null)
			{
				m_account.RemoveCurrencyListener(k_currencyEnergy, OnEnergyBalanceChanged);
			}

			if (m_saveDataService != null)
			{
				m_saveDataService.OnAllDataLoaded -= OnAllDataLoaded;
			}
		}

		/// <summary>
		/// Keeps the bank's maximum on the configured cap (the group may change, or the account be
		/// reset) and deposits the units that have come due.
		/// </summary>
		public override void ServiceUpdate()
		{
			if (m_ready)
			{
				ApplyEnergyCap();
				UpdateRegeneration();
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The time until the next unit of energy; zero when not regenerating.
		/// </summary>
		public TimeSpan GetNextRefreshTime()
		{
			TimeSpan nextRefreshTime = TimeSpan.Zero;
			if (m_regenerating)
			{
				nextRefreshTime = (m_timeRegenerationStart + GetRegenerationPeriod()) - GetUTCNow();
				// Zero once due: the unit is deposited on the next ServiceUpdate.
				if (nextRefreshTime < TimeSpan.Zero)
				{
					nextRefreshTime = TimeSpan.Zero;
				}
			}
			return nextRefreshTime;
		}

		public bool IsInfinite()
		{
			return GetUTCNow() < m_timeInfiniteEnergyEnd;
		}

		/// <summary>
		/// Makes energy infinite until the given number of seconds from now. A grant never cuts
		/// short infinite energy already running: when the current end is later, it is kept. A
		/// count of zero or less changes nothing.
		/// </summary>
		public void SetInfiniteEnergyEnd(int seconds)
		{
			if (seconds <= 0)
			{
				Debug.LogWarningFormat("EnergyService: ignoring {0} seconds of infinite energy", seconds);
				return;
			}

			DateTime end = GetUTCNow().AddSeconds(seconds);
			if (end > m_timeInfiniteEnergyEnd)
			{
				m_timeInfiniteEnergyEnd = end;
				SaveState();
			}
		}

		/// <summary>
		/// The time left of infinite energy; zero when energy is finite.
		/// </summary>
		public TimeSpan GetInfiniteEnergyTimeRemaining()
		{
			TimeSpan remaining = m_timeInfiniteEnergyEnd - GetUTCNow();
			if (remaining < TimeSpan.Zero)
			{
				remaining = TimeSpan.Zero;
			}
			return remaining;
		}
		#endregion

		#region ISerializable implementation
		/// <summary>
		/// {"Regenerating":bool, "RegenerationStarted":time, "InfiniteEnergyEnd":time}, times as
		/// XmlConvert round-trip UTC strings.
		/// </summary>
		public object Serialize()
		{
			var data = new JsonDictionary
			{
				{ k_keyRegenerating, m_regenerating },
				{ k_keyRegenerationStarted, XmlConvert.ToString(m_timeRegenerationStart, XmlDateTimeSerializationMode.RoundtripKind) },
				{ k_keyInfiniteEnergyEnd, XmlConvert.ToString(m_timeInfiniteEnergyEnd, XmlDateTimeSerializationMode.RoundtripKind) }
			};
			return data;
		}

		/// <summary>
		/// Missing keys read as not regenerating and not infinite.
		/// </summary>
		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

			m_regenerating = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyRegenerating, false));
			m_timeRegenerationStart = ReadTime(dictionary, k_keyRegenerationStarted);
			m_timeInfiniteEnergyEnd = ReadTime(dictionary, k_keyInfiniteEnergyEnd);
		}
		#endregion

		#region ISavable implementation
		public bool Load()
		{
			bool wasLoaded = false;
			if (FileSystem.DoesFileExist(k_filePath, FileSystem.Location.Persistent))
			{
				Dictionary<string, object> data = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
				Deserialize(data);
				wasLoaded = true;
				m_stateLoaded = true;
			}
			return wasLoaded;
		}

		/// <summary>
		/// Without immediate the file is written on the save thread.
		/// </summary>
		public void Save(bool immediate = false)
		{
			if (!m_stateLoaded)
			{
				return;
			}

			var data = Serialize() as Dictionary<string, object>;
			GlobalDirector.Service<SaveDataService>().Save(k_filePath, data, immediate, k_encrypted);
		}

		public void RegisterSavable()
		{
			GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
		}

		/// <summary>
		/// A new player: not regenerating (the starting balance is the bank's default data) and
		/// not infinite.
		/// </summary>
		public void LoadDefaultData()
		{
			m_regenerating = false;
			m_timeRegenerationStart = DateTime.MinValue;
			m_timeInfiniteEnergyEnd = DateTime.MinValue;
			m_stateLoaded = true;
		}

		public string GetRelativeFilePath()
		{
			return k_filePath;
		}
		#endregion

		#region Private Methods
		private void OnAllDataLoaded()
		{
			m_ready = true;
			ApplyEnergyCap();
			// Starts or stops regeneration to match the loaded balance and deposits what came due
			// while the game was closed.
			UpdateRegeneration();
		}

		/// <summary>
		/// Every change of the player's energy balance: a spend from the maximum starts
		/// regeneration, reaching the maximum stops it. A change while already regenerating keeps
		/// the running unit's clock.
		/// </summary>
		private void OnEnergyBalanceChanged(string accountID, string currency, BankAccount.BalanceValues balanceValues)
		{
			if (m_ready)
			{
				RefreshRegenerationState();
			}
		}

		private void RefreshRegenerationState()
		{
			int balance = m_account.GetBalance(k_currencyEnergy);
			if (balance >= GetMaximumEnergy())
			{
				if (m_regenerating)
				{
					m_regenerating = false;
					m_timeRegenerationStart = DateTime.MinValue;
					SaveState();
				}
			}
			else if (!m_regenerating)
			{
				m_regenerating = true;
				m_timeRegenerationStart = GetUTCNow();
				SaveState();
			}
		}

		/// <summary>
		/// Deposits one unit per whole period since the regeneration start, no more than the
		/// maximum allows, and moves the start on by the periods used. For example, with a 900
		/// second period, 3/5 energy and 2000 seconds since the start, 2 units are deposited and
		/// the start moves on 1800 seconds; with 4/5, 1 unit fills it and regeneration stops.
		/// </summary>
		private void UpdateRegeneration()
		{
			RefreshRegenerationState();
			if (!m_regenerating)
			{
				return;
			}

			DateTime now = GetUTCNow();
			if (m_timeRegenerationStart > now)
			{
				// The clock went back: the running unit restarts now rather than waiting longer.
				m_timeRegenerationStart = now;
				SaveState();
				return;
			}

			TimeSpan period = GetRegenerationPeriod();
			long units = (now - m_timeRegenerationStart).Ticks / period.Ticks;
			if (units <= 0)
			{
				return;
			}

			int missing = GetMaximumEnergy() - m_account.GetBalance(k_currencyEnergy);
			int deposit = (int)Math.Min(units, (long)missing);

			// The start moves on before the deposit, so the listener sees the new clock.
			m_timeRegenerationStart += TimeSpan.FromTicks(period.Ticks * deposit);
			m_account.Deposit(k_currencyEnergy, deposit);

			// Reaching the maximum stopped regeneration and saved in the listener.
			if (m_regenerating)
			{
				SaveState();
			}
		}

		/// <summary>
		/// Writes the configured cap into the bank account when it differs; this also creates the
		/// account's Energy item, which the energy UI expects.
		/// </summary>
		private void ApplyEnergyCap()
		{
			int cap = GetMaximumEnergy();
			if (!m_account.HasBalanceLimit(k_currencyEnergy) || m_account.GetMaximumBalance(k_currencyEnergy) != cap)
			{
				m_account.SetCurrencyMaximum(k_currencyEnergy, cap);
			}
		}

		private int GetMaximumEnergy()
		{
			return EnergyConfig.GetEnergyCap();
		}

		/// <summary>
		/// At least one second, so a bad configuration cannot stall the division in
		/// UpdateRegeneration.
		/// </summary>
		private TimeSpan GetRegenerationPeriod()
		{
			return TimeSpan.FromSeconds(Mathf.Max(1, EnergyConfig.GetEnergyRefillRate()));
		}

		private DateTime GetUTCNow()
		{
			return (m_timeService != null) ? m_timeService.GetUTCNow() : DateTime.UtcNow;
		}

		private void SaveState()
		{
			if (m_ready)
			{
				Save(false);
			}
		}

		private static DateTime ReadTime(Dictionary<string, object> dictionary, string key)
		{
			object value = JsonWrapper.GetValueOrDefault(dictionary, key, null);
			if (value == null)
			{
				return DateTime.MinValue;
			}
			return XmlConvert.ToDateTime(JsonWrapper.AsString(value), XmlDateTimeSerializationMode.RoundtripKind);
		}
		#endregion
	}
}
