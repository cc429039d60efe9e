using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
	/// <summary>
	/// One audio bank: the sound events AudioService loads and unloads together. The file name is
	/// the bank id, and the file holds {"Sounds":[AudioData, ...]}.
	/// </summary>
	public sealed class AudioBankMetaData : IMetaDataSerializable
	{
		#region Keys
		private const string k_keySounds = "Sounds";
		#endregion

		#region Properties
		public string m_id { get; set; }
		public AudioData[] m_audioData { get; private set; }
		#endregion

		#region ISerializable implementation
		public object Serialize()
		{
			return new JsonDictionary()
			{
				{ k_keySounds, JsonWrapper.SerializeListOfSerializables(m_audioData) }
			};
		}

		/// <summary>
		/// A bank without "Sounds" is logged by the required-key check and loads as an empty bank.
		/// </summary>
		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

			m_audioData = JsonWrapper.AsArrayOfSerializables<AudioData>(JsonWrapper.GetValueOrAssert(dictionary, k_keySounds));
		}
		#endregion
	}
}
