/*
 * Holds currency and item amounts keyed by name, read from a parsed JSON object whose two optional
 * sections are keyed "Currencies" and "Items".
 */
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
	public sealed class CostsContainer : ISerializable
    {
		public object Serialize()
		{
			return null;
		}

        public void Deserialize(object data)
        {
            Dictionary<string, object> dict = JsonWrapper.AsDictionary(data);
			
			// A missing section leaves its table untouched, so it stays empty or keeps the values
			// from an earlier call.
			if (dict.ContainsKey (k_keyCurrencies))
				m_currencies = JsonWrapper.AsDictionary<string, int>(JsonWrapper.GetValue (dict, k_keyCurrencies));
			if (dict.ContainsKey (k_keyItems))
				m_items = JsonWrapper.AsDictionary<string, int>(JsonWrapper.GetValue (dict, k_keyItems));
        }

		public Dictionary<string, int> m_currencies = new Dictionary<string, int>();
		public Dictionary<string, int> m_items = new Dictionary<string, int>();

		const string k_keyCurrencies = "Currencies";
		const string k_keyItems = "Items";
    }
}
