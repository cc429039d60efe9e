using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
	/// <summary>
	/// One sound event of an audio bank: the sound id callers play, the channel it plays on, the
	/// clips it picks from at random and how it may repeat. Read from one entry of the bank's
	/// "Sounds" array, for example
	/// {"ID":"UIPanelOpen","Channel":"UI","Clips":["Audio/UI/PanelOpen"],"Volume":0.8}.
	/// </summary>
	public sealed class AudioData : ISerializable
	{
		#region Keys
		private const string k_keyId = "ID";
		private const string k_keyChannel = "Channel";
		private const string k_keyResourcePaths = "Clips";
		private const string k_keyLooping = "Looping";
		private const string k_keyPitchMode = "PitchMode";
		private const string k_keyRepeatMinTime = "RepeatMinTime";
		private const string k_keyMaxNumberInstances = "MaxInstances";
		private const string k_keyVolume = "Volume";
		#endregion

		#region Defaults
		/// <summary>
		/// Without "MaxInstances" a sound plays one instance at a time.
		/// </summary>
		private const int k_defaultMaxNumberInstances = 1;
		private const float k_defaultVolume = 1f;
		#endregion

		#region Properties
		public string m_id { get; private set; }
		/// <summary>
		/// Matched against the names given to AudioService.SetChannelProperties.
		/// </summary>
		public string m_channelName { get; private set; }
		/// <summary>
		/// Resources paths of the AudioClips; one is picked at random each time the sound plays.
		/// </summary>
		public string[] m_resourcePaths { get; private set; }
		public bool m_looping { get; private set; }
		public AudioClipPitchMode m_pitchMode { get; private set; }
		/// <summary>
		/// Seconds of unscaled time before the sound may start again.
		/// </summary>
		public float m_repeatMinTime { get; private set; }
		public int m_maxNumberInstances { get; private set; }
		/// <summary>
		/// 0 to 1; multiplied by the channel's volume when the sound plays.
		/// </summary>
		public float m_volume { get; private set; }
		#endregion

		#region ISerializable implementation
		public object Serialize()
		{
			return new JsonDictionary()
			{
				{ k_keyId, m_id },
				{ k_keyChannel, m_channelName },
				{ k_keyResourcePaths, JsonWrapper.SerializeArrayOfTypes(m_resourcePaths) },
				{ k_keyLooping, m_looping },
				{ k_keyPitchMode, m_pitchMode.ToString() },
				{ k_keyRepeatMinTime, m_repeatMinTime },
				{ k_keyMaxNumberInstances, m_maxNumberInstances },
				{ k_keyVolume, m_volume }
			};
		}

		/// <summary>
		/// "ID", "Channel" and "Clips" are required; the rest fall back to a one-shot at full
		/// volume, no pitch variance, no repeat delay and one instance at a time.
		/// </summary>
		public void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);

			m_id = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyId));
			m_channelName = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyChannel));

			m_resourcePaths = JsonWrapper.AsArray<string>(JsonWrapper.GetValueOrAssert(dictionary, k_keyResourcePaths));

			m_looping = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyLooping, false));
			m_pitchMode = JsonWrapper.AsEnum<AudioClipPitchMode>(JsonWrapper.GetValueOrDefault(dictionary, k_keyPitchMode, AudioClipPitchMode.None.ToString()));
			m_repeatMinTime = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyRepeatMinTime, 0f));
			m_maxNumberInstances = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyMaxNumberInstances, k_defaultMaxNumberInstances));
			m_volume = JsonWrapper.AsFloat(JsonWrapper.GetValueOrDefault(dictionary, k_keyVolume, k_defaultVolume));
		}
		#endregion
	}
}
