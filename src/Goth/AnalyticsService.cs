/*
 * Builds analytics events and sends them through the PSDK analytics service. Callers record values
 * into a shared parameter table with LogParameter or IncreaseParamCount. When an event is logged,
 * UpdateCommonParams first refreshes balances, progress and store details in that table.
 * ConstructEventParams then copies the keys that AnalyticsUtils lists for the event name, using
 * defaults for keys not yet recorded. Caller extras are merged without overwriting existing keys,
 * and the payload is validated before it is sent.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using TabTale.Plugins.PSDK;
using UnityEngine;

namespace Goth
{
	public sealed class AnalyticsService : Service
	{
		/// <summary>
		/// Entries persist across events until ResetParameters, so an event can carry a value
		/// recorded long before it was logged.
		/// </summary>
		private Dictionary<string, object> m_eventParameters = new Dictionary<string, object>();

		public AnalyticsService()
		{
		}

		public void ResetParameters()
		{
			m_eventParameters.Clear ();
		}

		public void LogParameter(string key,object value)
		{
			m_eventParameters[key] = value;
		}

		/// <summary>
		/// A missing key starts at amount, a stored int is incremented, and any other stored type
		/// is left unchanged with an error. Example: for an absent key, one call gives 1 and a
		/// further call with amount 3 gives 4.
		/// </summary>
		public void IncreaseParamCount(string key,int amount = 1)
		{
			if (m_eventParameters.ContainsKey (key)) {
				if(m_eventParameters[key] is int)
				{
					int val = m_eventParameters[key].AsInt ();
					val += amount;
					m_eventParameters[key] = val;
				}
				else
				{
					Debug.LogErrorFormat ("Invalid operation. Cannot increment type that is not int");
				}

			} else {
				m_eventParameters[key] = amount;
			}
		}

		/// <summary>
		/// Caller fields go in first, and extra params whose keys already exist are dropped with a
		/// warning; the common parameters for the transaction event are then added on top.
		/// </summary>
		public void LogTransaction(string transactionName,Dictionary<string,object> productsReceived,Dictionary<string,object> productsSpent,Dictionary<string,object> otherParams = null,string transactionType = "TRADE")
		{
			IPsdkAnalytics psdkAnalytics = PSDKMgr.Instance.GetAnalyticsService ();

			if (psdkAnalytics != null) {

				JsonDictionary eventParams = new JsonDictionary ();
				eventParams ["productsReceived"] = productsReceived;
				eventParams ["productsSpent"] = productsSpent;

				eventParams ["transactionName"] = transactionName;
				eventParams ["transactionType"] = transactionType;

				// The tick count of the current UTC time serves as the identifier string.
				eventParams ["transactionID"] = System.DateTime.UtcNow.Ticks.ToString ();

				if (otherParams != null) {
					foreach (var data in otherParams) {
						if (!eventParams.ContainsKey (data.Key)) {
							eventParams [data.Key] = data.Value;
						} else {
							Debug.LogWarningFormat ("Duplicate key found in additional params: {0}", data.Key);
						}
					}					
				}

				// Refreshes balances and progress before the payload is built, so the transaction
				// carries current values.
				UpdateCommonParams ();
				eventParams.AddDictionary(ConstructEventParams ("transaction"));

				LogEventInternal ("transaction", eventParams);
			} else {
				Debug.LogError ("Unable to retrieve analyticsService");
			}
		}

		public void LogEvent(string eventName,JsonDictionary optionalParams = null, bool timed = false)
		{
			UpdateCommonParams ();

			// Constructed parameters take precedence: an optional key that is already present is
			// logged as an error and ignored.
			JsonDictionary eventParams = ConstructEventParams(eventName);

			if (optionalParams != null) {
				foreach (var item in optionalParams) {
					if (!eventParams.ContainsKey (item.Key)) {
						eventParams [item.Key] = item.Value;
					} else {
						Debug.LogErrorFormat ("Duplicate Key found. Event: {0} Key: {1} Orig: {2} New: {3}", eventName, item.Key, eventParams [item.Key].ToString (), item.Value.ToString ());
					}
				}
			}		

			if (ValidateEventParams (eventName, eventParams)) {
				LogEventInternal (eventName, eventParams, timed);
			} else {
				Debug.LogError ("Invalid event parameters: " + eventName);
			}
		}

		public void EndLogEvent(string eventName)
		{
			// UpdateCommonParams is not called here, so the closing payload uses whatever values
			// were last recorded.
			JsonDictionary eventParams = ConstructEventParams(eventName);

			if (ValidateEventParams (eventName, eventParams)) {
				EndLogEvent (eventName, eventParams);
			} else {
				Debug.LogError ("Invalid event parameters: " + eventName);
			}
		}

		/// <summary>
		/// Checks the event name first, then each key in turn, stopping at the first failure and
		/// logging which one failed.
		/// </summary>
		private bool ValidateEventParams(string eventName,Dictionary<string,object> eventParams)
		{
			bool valid = ValidateEventString (eventName);

			if (valid) {

				foreach (string key in eventParams.Keys) {
					valid = ValidateEventString (key);
					if (!valid) {

						Debug.LogErrorFormat ("Invalid event key: {0}", key);
						break;
					}
				}
			} else {
				Debug.LogErrorFormat ("Invalid event name: {0}", eventName);
			}

			return valid;
		}

		public bool ValidateEventString(string eventString)
		{
			return true;
		}

		/// <summary>
		/// Echoes the serialized payload to the console as a warning, then sends it to
		/// k_defaultTargets.
		/// </summary>
		private void LogEventInternal(string eventName,Dictionary<string,object> eventParams,bool timed = false)
		{
			IPsdkAnalytics psdkAnalytics = PSDKMgr.Instance.GetAnalyticsService ();

			if (psdkAnalytics != null) {

				if (ValidateEventParams (eventName, eventParams)) {
					Debug.LogWarningFormat ("New Event: {0} - {1} ", eventName, CoreFramework.Json.JsonWrapper.Serialize (eventParams));

					psdkAnalytics.LogEvent (k_defaultTargets,eventName, eventParams, timed);
				}
			} else {
				Debug.LogError ("Unable to retrieve analyticsService");
			}
		}

		/// <summary>
		/// Works like LogEventInternal, but with a caller-chosen target mask and no console echo.
		/// </summary>
		private void LogEvent(string eventName,long targetsMask,Dictionary<string,object> eventParams,bool timed = false)
		{
			IPsdkAnalytics psdkAnalytics = PSDKMgr.Instance.GetAnalyticsService ();

			if (psdkAnalytics != null) {

				if (ValidateEventParams (eventName, eventParams)) {
					psdkAnalytics.LogEvent (targetsMask,eventName, eventParams, timed);
				}
			} else {
				Debug.LogError ("Unable to retrieve analyticsService");
			}
		}

		private void EndLogEvent(string eventName,Dictionary<string,object> eventParams)
		{
			IPsdkAnalytics psdkAnalytics = PSDKMgr.Instance.GetAnalyticsService ();

			if (psdkAnalytics != null) {

				if (ValidateEventParams (eventName, eventParams)) {
					psdkAnalytics.EndLogEvent (eventName, eventParams);
				}
			} else {
				Debug.LogError ("Unable to retrieve analyticsService");
			}
		}

		/// <summary>
		/// An event name missing from AnalyticsUtils.k_eventNameToParams yields an empty dictionary
		/// and an error. A listed key that was never recorded is filled from
		/// AnalyticsUtils.GetDefaultValue.
		/// </summary>
		private JsonDictionary ConstructEventParams(string eventName)
		{
			JsonDictionary eventParams = new JsonDictionary ();

			if (AnalyticsUtils.k_eventNameToParams.ContainsKey (eventName)) {
				string[] paramKeys = AnalyticsUtils.k_eventNameToParams [eventName];

				foreach (string key in paramKeys) {
					object value;
					if (!m_eventParameters.TryGetValue (key, out value)) {
						Debug.Log ("Invalid param Key: " + key);
						value = AnalyticsUtils.GetDefaultValue (key);
					}
					eventParams [key] = value;
				}
			} else {
				Debug.LogError ("Invalid event name: " + eventName);
			}

			return eventParams;
		}

		/// <summary>
		/// Overwrites these shared entries on every call, so they reflect the state at the moment
		/// an event is logged.
		/// </summary>
		private void UpdateCommonParams()
		{
			LogParameter("isInitiator",true);
			LogParameter ("transactionServer", "GOOGLE");

			// Balances come from the account named "DefaultPlayerBank", one currency name per
			// parameter.
			var bank = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
			LogParameter ("softCurrencyBalance", bank.GetBalance("Grind"));
			LogParameter ("hardCurrencyBalance", bank.GetBalance("Premium"));
			LogParameter ("keysBalance", bank.GetBalance("LootBoxKey"));
			LogParameter ("staminaBalance", bank.GetBalance("Energy"));

			var progressionService = GlobalDirector.Service<ProgressionService> ();
			LogParameter ("userXP", progressionService.GetTotalStars ());
			LogParameter("characterName",progressionService.ProgressionData.m_selectedPlayerType.ToString());

			var iapService = GlobalDirector.Service<IAPService>();
			LogParameter ("realCurrencyType", iapService.ISOCurrencyCode);
		}

		/// <summary>
		/// Target mask that LogEventInternal passes to the PSDK for events from LogEvent and
		/// LogTransaction.
		/// </summary>
		public const long k_defaultTargets = 6;
	}
}
