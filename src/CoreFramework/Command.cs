/*
 * Holds one command read from JSON data: a required type string, an optional value and an optional
 * parameter dictionary, all filled by Deserialize. Serialize refuses to serialise and returns
 * null.
 */
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// Command class used to wrap the interpretted data into.
	/// 
	/// For more information see:
	/// - CommandInterperter.cs
	/// - CommandProcessor.cs
	/// - CommandProcessingService.cs
	/// </summary>
	public sealed class Command : ISerializable
	{
		public const string k_type = "Type";
		public const string k_value = "Value";
		public const string k_parameters = "Parameters";

		public string m_type = string.Empty;
		public object m_value = null;
		public Dictionary<string, object> m_parameters = new Dictionary<string, object>();

		public Command() { }
		public Command(string type)
		{
			m_type = type;
		}

		public object Serialize()
		{
			Debug.LogError("Commands should not be serialised");
			return null;
		}

		public void Deserialize(object data)
		{
			Dictionary<string, object> dict = JsonWrapper.AsDictionary(data);

			// Type is fetched with GetValueOrAssert, while Value and Parameters are read only when
			// their keys exist, otherwise keeping null and an empty dictionary.
			m_type = JsonWrapper.AsString(dict.GetValueOrAssert(k_type));

			if(dict.ContainsKey(k_value))
			{
				m_value = JsonWrapper.GetValue(dict, k_value);
			}

			if(dict.ContainsKey(k_parameters))
			{
				m_parameters = JsonWrapper.AsDictionary(JsonWrapper.GetValue(dict, k_parameters));
			}
		}
	}
}
