/*
 * Plays sounds grouped into channels whose ids are used as bit flags, so one int can select
 * several channels to stop, mute or set a volume on. Audio banks from the metadata service become
 * LoadedAudioClip records keyed by sound id. Each record counts the banks that list it, so
 * unloading a bank frees only the clips no other bank still holds. Playing a sound looks up its
 * record and hands it to the owning AudioChannel, which returns an AudioAdapter. PlayingAudioClip
 * tracks one playing instance on a PooledAudioSource, holds one of its record's instance slots and
 * eases volume over time, while ServiceUpdate forwards each frame to every channel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CoreFramework
{
	public class AudioService : Service
	{
		/// <summary>
		/// Bitfield queries test each key with a bitwise AND, so an id such as 3 would match masks
		/// for both 1 and 2.
		/// </summary>
		protected Dictionary<int, AudioChannel> m_channelsById = new Dictionary<int, AudioChannel>();
		/// <summary>
		/// Maps a mute mode id to the bitfield of channels that mode silences; read by SetMuteMode.
		/// </summary>
		private Dictionary<int, int> m_channelsToMuteByModeId = new Dictionary<int, int>();
		/// <summary>
		/// One record per sound id across all loaded banks; an id listed in several banks shares
		/// this single entry.
		/// </summary>
		private Dictionary<string, LoadedAudioClip> m_audioClipsById = new Dictionary<string, LoadedAudioClip>();

		/// <summary>
		/// Sentinel passed on to FadeIn by CrossFade when the caller gives no target volume.
		/// </summary>
		public const float k_unspecifiedVolume = -1.0f;
		public const float k_defaultTransitionDuration = 1f;

		private const string k_audioSourcesContainer = "AudioSources";

		/// <summary>
		/// Last mode given to SetMuteMode.
		/// </summary>
		private int m_muteMode;

		private Transform m_containerTransform;

		private MetadataService m_metadataService;
		private AudioBankMetaDataLoader m_audioDataLoader;

		/// <summary>
		/// Creates a root GameObject kept across scene loads by DontDestroyOnLoad; each channel's
		/// container object is parented under it.
		/// </summary>
		public AudioService()
		{
			GameObject audioContainer = new GameObject(k_audioSourcesContainer);
			UnityEngine.Object.DontDestroyOnLoad(audioContainer);
			audioContainer.transform.localPosition = Vector3.zero;
			m_containerTransform = audioContainer.transform;
		}

		/// <summary>
		/// The loader is fetched here, so LoadAudioBank(string) depends on this having run; the as
		/// cast leaves the field null if the registered loader is of another type.
		/// </summary>
		public override void OnCompleteInitialisation()
		{
			m_metadataService = GlobalDirector.Service<MetadataService>();
			m_audioDataLoader = m_metadataService.GetLoader<AudioBankMetaData>() as AudioBankMetaDataLoader;
		}

		public override void ServiceUpdate()
		{
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				kvPair.Value.Update();
			}
		}

		/// <summary>
		/// Channels are reset but stay registered, while every clip record is cleaned and dropped,
		/// so banks must be loaded again before sounds can play.
		/// </summary>
		public override void OnUnregister()
		{
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				kvPair.Value.ResetAudioChannel();
			}

			foreach (KeyValuePair<string, LoadedAudioClip> kvPair in m_audioClipsById)
			{
				kvPair.Value.CleanUp();
			}
			m_audioClipsById.Clear();
		}

		/// <summary>
		/// Replaces any bitfield already stored for the mode; it takes effect on the next
		/// SetMuteMode call, not on a mode that is already active.
		/// </summary>
		public void AddMuteModeChannels(int muteModeId, int channelBitfield)
		{
			DictionaryUtils.AddOrUpdate(m_channelsToMuteByModeId, muteModeId, channelBitfield);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate channel id. Each channel gets its own container
		/// object under the root.
		/// </summary>
		public void SetChannelProperties(int channelId, string name, int limit, float volume)
		{
			GameObject containerObj = new GameObject(name);
			containerObj.transform.SetParent(m_containerTransform);
			containerObj.transform.localPosition = Vector3.zero;
			m_channelsById.Add(channelId, new AudioChannel(channelId, name, limit, volume, containerObj.transform));
		}

		// Just a direct pass-through to PlaySound( string, bool, Vector3 )
		public AudioAdapter Play2DSound(string soundId, int timeSamples=0)
		{
			return PlaySound(soundId, false, Vector3.zero, timeSamples);
		}

		// Just a direct pass-through to PlaySound( string, bool, Vector3 )
		public AudioAdapter Play3DSound(string soundId, Vector3 position, int timeSamples=0)
		{
			return PlaySound(soundId, true, position, timeSamples);
		}

		// Find the audio adapter containing the sound
		public List<AudioAdapter> GetAudioAdaptersForSound(string soundId)
		{
			// An unknown id logs a warning and gives an empty list rather than null, so callers
			// can iterate the result directly.
			List<AudioAdapter> retAudioAdapters = null;
			if (!m_audioClipsById.ContainsKey(soundId))
			{
				Debug.LogWarningFormat("No audio clips with id in bank: {0}", soundId);
				retAudioAdapters = new List<AudioAdapter>();
			}
			else
			{
				var audioClipData = m_audioClipsById[soundId];
				var audioChannel = GetChannel(audioClipData.m_channelId);
				retAudioAdapters = audioChannel.GetAudioAdaptersWithAudioClip(audioClipData);
			}

			return retAudioAdapters;
		}

		/// <summary>
		/// Stops every channel whose id shares a set bit with the mask; for example, mask 5 stops
		/// channels 1 and 4 but not 2.
		/// </summary>
		public void StopChannel(int channelIdBitfield)
		{
			List<AudioChannel> channelList = GetChannelsInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.Stop();
			}
		}

		/// <summary>
		/// Recomputes every channel, so channels outside the mode's bitfield are unmuted even if
		/// MuteChannel muted them earlier; an unregistered mode gives bitfield 0 and unmutes all.
		/// </summary>
		public void SetMuteMode(int muteMode)
		{
			m_muteMode = muteMode;
			int channelsToMute = GetMuteModeChannels(m_muteMode);
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				int channelId = kvPair.Key;
				if ((channelId & channelsToMute) != 0)
				{
					kvPair.Value.Mute();
				}
				else
				{
					kvPair.Value.Unmute();
				}
			}
		}

		/// <summary>
		/// Returns 0 with a warning for an unknown id, which looks the same as a channel set to
		/// silence.
		/// </summary>
		public float GetChannelVolume(int channelId)
		{
			float retVolume = 0f;
			if (m_channelsById.ContainsKey(channelId))
			{
				AudioChannel audioChannel = GetChannel(channelId);
				retVolume = audioChannel.m_volume;
			}
			else
			{
				Debug.LogWarningFormat("channel with id {0} does not exist", channelId);
			}

			return retVolume;
		}

		public void SetChannelVolume(int channelIdBitfield, float volume)
		{
			// Out-of-range requests are clamped first, so 1.5 becomes 1 and -0.2 becomes 0, before
			// the value is applied to each matched channel.
			float clampedVol = Mathf.Clamp(volume, 0f, 1f);
			List<AudioChannel> channelList = GetChannelsInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.SetVolume(clampedVol);
			}
		}

		public void MuteChannel(int channelIdBitfield)
		{
			var channelList = GetChannelsInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.Mute();
			}
		}

		/// <summary>
		/// Uses the complement selection: with channels 1, 2 and 4, mask 1 mutes 2 and 4, and mask
		/// 0 mutes every channel.
		/// </summary>
		public void MuteAllChannelsExcept(int channelIdBitfield)
		{
			var channelList = GetChannelsNotInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.Mute();
			}
		}

		public void UnmuteChannel(int channelIdBitfield)
		{
			var channelList = GetChannelsInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.Unmute();
			}
		}

		/// <summary>
		/// Same selection as MuteAllChannelsExcept, unmuting instead.
		/// </summary>
		public void UnmuteAllChannelsExcept(int channelIdBitfield)
		{
			var channelList = GetChannelsNotInBitfield(channelIdBitfield);
			for (int i = channelList.Count-1; i >= 0; --i)
			{
				AudioChannel audioChannel = channelList[i];
				audioChannel.Unmute();
			}
		}

		public void MuteAll()
		{
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				AudioChannel audioChannel = kvPair.Value;
				audioChannel.Mute();
			}
		}

		public void UnmuteAll()
		{
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				AudioChannel audioChannel = kvPair.Value;
				audioChannel.Unmute();
			}
		}

		/// <summary>
		/// Looks the bank up by name through the loader set in OnCompleteInitialisation; a missing
		/// bank is logged and nothing loads.
		/// </summary>
		public void LoadAudioBank(string audioBankName)
		{
			AudioBankMetaData audioBankMetaData = m_audioDataLoader.GetItem(audioBankName);
			if (audioBankMetaData != null)
			{
				LoadAudioBank(audioBankMetaData);
			}
			else
			{
				Debug.LogError("Unable to find audio bank: " + audioBankName);
			}
		}

		/// <summary>
		/// Channel names are resolved against channels already registered, so SetChannelProperties
		/// must run first; a name with no channel resolves to 0.
		/// </summary>
		public void LoadAudioBank(AudioBankMetaData audioBankMetaData)
		{
			var meta = audioBankMetaData.m_audioData;
			var identifier = audioBankMetaData.m_id;
			for (int i = 0; i < meta.Length; ++i)
			{
				AudioData audioData = meta[i];
				int channelId = GetAudioChannelIdFromName(audioData.m_channelName);

				// A sound id already loaded by another bank is shared only when its paths and
				// channel agree; on a conflict the error is logged and the first record stays
				// unchanged, without a reference to this bank.
				if (m_audioClipsById.ContainsKey(audioData.m_id))
				{
					LoadedAudioClip loadedAudioClip = m_audioClipsById[audioData.m_id];
					if (!loadedAudioClip.HasSameResourcePaths(audioData.m_resourcePaths))
					{
						Debug.LogErrorFormat("found two sound events with the same id but different clips: {0} in bank {1}",
											 audioData.m_id, identifier);
					}
					else if (loadedAudioClip.m_channelId != channelId)
					{
						Debug.LogErrorFormat("found two sound events with the same id but different audio channels: {0} in bank {1}",
											 audioData.m_id, identifier);
					}
					else
					{
						loadedAudioClip.AddBankReference(identifier);
					}
				}
				else
				{
					// Constructing the record loads its clips from Resources immediately.
					LoadedAudioClip loadedAudioClip = new LoadedAudioClip(audioData, channelId, identifier);
					m_audioClipsById.Add(loadedAudioClip.m_id, loadedAudioClip);
				}
			}
		}

		/// <summary>
		/// Keys are collected and removed after the loop because changing a Dictionary while
		/// enumerating it throws.
		/// </summary>
		public void UnloadAudioBank(string audioBankId)
		{
			List<string> clipsToRemove = new List<string>();
			foreach (KeyValuePair<string, LoadedAudioClip> kvPair in m_audioClipsById)
			{
				LoadedAudioClip clip = kvPair.Value;

				if (!clip.HasBankReference(audioBankId))
				{
					continue;
				}

				// A count of 1 here is this bank's own reference, so the clip's audio is stopped
				// and the record freed; clips shared with other banks only lose this bank's
				// reference.
				if (clip.GetNumberReferences() <= 1)
				{
					AudioChannel audioChannel = GetChannel(clip.m_channelId);
					audioChannel.StopAudioWithClipData(clip);
					clip.CleanUp();
					clipsToRemove.Add(kvPair.Key);
				}
				else
				{
					clip.RemoveReference(audioBankId);
				}
			}

			for (int j = 0; j < clipsToRemove.Count; ++j)
			{
				m_audioClipsById.Remove(clipsToRemove[j]);
			}
		}

		/// <summary>
		/// Either adapter may be null, so the call also works as a plain fade-out or fade-in.
		/// </summary>
		public void CrossFade(AudioAdapter audioToEnd, AudioAdapter audioToStart, float duration = k_defaultTransitionDuration, float targetVolume = k_unspecifiedVolume)
		{
			if (audioToEnd != null)
			{
				audioToEnd.FadeOut(duration);
			}

			if (audioToStart != null)
			{
				audioToStart.FadeIn(duration, targetVolume);
			}
		}

		public AudioSequence Begin2DAudioSequence(AudioSequenceDesc descriptor)
		{
			return BeginAudioSequence(descriptor, false, Vector3.zero);
		}

		public AudioSequence Begin3DAudioSequence(AudioSequenceDesc descriptor, Vector3 position)
		{
			return BeginAudioSequence(descriptor, true, position);
		}

		/// <summary>
		/// An unknown id logs an error and returns null, so callers of Play2DSound and Play3DSound
		/// must check the result.
		/// </summary>
		private AudioAdapter PlaySound(string soundId, bool is3D, Vector3 position, int timeSamples)
		{
			AudioAdapter retAudioAdapter = null;
			if (!m_audioClipsById.ContainsKey(soundId))
			{
				Debug.LogErrorFormat("No audio clips with id in bank: {0}", soundId);
			}
			else
			{
				var audioClipData = m_audioClipsById[soundId];
				var audioChannel = GetChannel(audioClipData.m_channelId);
				retAudioAdapter = audioChannel.PlayAudioClip(audioClipData, is3D, position, timeSamples);
			}

			return retAudioAdapter;
		}

		private AudioSequence BeginAudioSequence(AudioSequenceDesc descriptor, bool is3D, Vector3 position)
		{
			return new AudioSequence(descriptor, is3D, position, this);
		}

		/// <summary>
		/// Modes never registered through AddMuteModeChannels yield 0, which mutes no channel.
		/// </summary>
		private int GetMuteModeChannels(int muteModeId)
		{
			int retMuteChannels = DictionaryUtils.GetValueOrDefault(m_channelsToMuteByModeId, muteModeId, 0);
			return retMuteChannels;
		}

		/// <summary>
		/// Linear search by name; if several channels share a name, the last one enumerated wins,
		/// and no match returns 0.
		/// </summary>
		private int GetAudioChannelIdFromName(string channelName)
		{
			bool hasId = false;
			int channelId = 0;
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				if (kvPair.Value.m_name == channelName)
				{
					hasId = true;
					channelId = kvPair.Key;
				}
			}

			return channelId;
		}

		/// <summary>
		/// Selects channels whose id has any bit in common with the mask; for example, mask 6
		/// (binary 110) picks channels 2 and 4.
		/// </summary>
		private List<AudioChannel> GetChannelsInBitfield(int channelIdBitfield)
		{
			var retList = new List<AudioChannel>();
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				if ((kvPair.Key & channelIdBitfield) != 0)
				{
					retList.Add(kvPair.Value);
				}
			}
			return retList;
		}

		/// <summary>
		/// Complement of GetChannelsInBitfield: channels sharing no bit with the mask, so mask 0
		/// selects all of them.
		/// </summary>
		private List<AudioChannel> GetChannelsNotInBitfield(int channelIdBitfield)
		{
			var retList = new List<AudioChannel>();
			foreach (KeyValuePair<int, AudioChannel> kvPair in m_channelsById)
			{
				if ((kvPair.Key & channelIdBitfield) == 0)
				{
					retList.Add(kvPair.Value);
				}
			}
			return retList;
		}
		
		/// <summary>
		/// The Dictionary indexer throws KeyNotFoundException for an id with no channel.
		/// </summary>
		private AudioChannel GetChannel(int channelId)
		{
			return m_channelsById[channelId];
		}
	}

	/// <summary>
	/// Per-sound record built from one AudioData entry: the loaded clip variants, play and pitch
	/// settings, the ids of playing instances used for throttling, and the banks that reference it.
	/// </summary>
	public class LoadedAudioClip
	{
		private const float k_smallPitchVariance = 0.05946f; // 1f semitone variance
		private const float k_largePitchVariance = 0.12245f; // 2f semitone variance

		private List<AudioClip> m_audioClips; // All the (Unity) audio clips we've loaded with paths from AudioData.m_resourcePaths
		private string[] m_audioClipPaths;

		private readonly float[] k_smallVariances = new float[] { -k_smallPitchVariance, k_smallPitchVariance };
		private readonly float[] k_largePitchVariances = new float[] { -k_largePitchVariance, k_largePitchVariance };

		private AudioPlayMode m_playMode;
		private AudioClipPitchMode m_pitchMode;

		/// <summary>
		/// Minimum seconds between starts of this sound, compared against unscaled time.
		/// </summary>
		private float m_repeatMinTime;
		/// <summary>
		/// Unscaled time of the last AddPlayingInstance call; it starts at 0.
		/// </summary>
		private float m_lastPlayedTime;

		private int m_maxPlayingInstances;
		private List<int> m_playingInstances; // instance Ids of PlayingAudioClip

		private int m_lastSelectionIndex;

		private HashSet<string> m_bankReferences; // the ids of the banks we are referenced to, should be 0 if not in any bank
 
		/// <summary>
		/// Clips are loaded here, and the volume is clamped to the range 0 to 1.
		/// </summary>
		public LoadedAudioClip(AudioData audioData, int channelId, string audioBankId)
		{
			m_id = audioData.m_id;
			m_audioClipPaths = audioData.m_resourcePaths;
			m_channelId = channelId;

			m_playMode = audioData.m_looping ? AudioPlayMode.Looping : AudioPlayMode.OneShot;
			m_pitchMode = audioData.m_pitchMode;

			m_maxPlayingInstances = 1;
			m_repeatMinTime = audioData.m_repeatMinTime;

			m_playingInstances = new List<int>();

			m_bankReferences = new HashSet<string>();
			m_bankReferences.Add(audioBankId);

			m_maxPlayingInstances = audioData.m_maxNumberInstances;

			m_audioClips = LoadAudioClips(m_audioClipPaths);

			m_volume = Mathf.Clamp01(audioData.m_volume);
		}

		public string m_id { get; private set; }
		public int m_channelId { get; private set; }

		public float m_volume { get; private set; }

		/// <summary>
		/// Both limits must pass: with m_repeatMinTime 0.2 and a last play at 10.0, a request at
		/// 10.1 is refused even below the instance cap. Unscaled time keeps the gap independent of
		/// Time.timeScale.
		/// </summary>
		public bool CanPlayMoreInstances()
		{
			bool retPlayMore = false;
			if (Time.unscaledTime >= m_lastPlayedTime + m_repeatMinTime 
				&& m_playingInstances.Count < m_maxPlayingInstances)
			{
				retPlayMore = true;
			}
			return retPlayMore;
		}

		/// <summary>
		/// PlayingAudioClip calls this from its constructor, so checking CanPlayMoreInstances has
		/// to happen before that object is built.
		/// </summary>
		public void AddPlayingInstance(int playingInstanceId)
		{
			m_playingInstances.Add(playingInstanceId);
			m_lastPlayedTime = Time.unscaledTime;
		}
		
		/// <summary>
		/// Called from PlayingAudioClip.CleanUp; until then the instance keeps occupying one of the
		/// slots counted by CanPlayMoreInstances.
		/// </summary>
		public void RemovePlayingInstance(int playingInstanceId)
		{
			m_playingInstances.Remove(playingInstanceId);
		}

		/// <summary>
		/// Returns a pitch multiplier around 1: SmallVariance gives a random value within 1 ±
		/// 0.05946, LargeVariance within 1 ± 0.12245, and any other mode exactly 1.
		/// </summary>
		public float GetPitchVariance()
		{
			float finalPitch = 1f;
			switch (m_pitchMode)
			{
				case AudioClipPitchMode.LargeVariance:
					finalPitch += Random.Range(k_largePitchVariances[0], k_largePitchVariances[1]);
					break;
				case AudioClipPitchMode.SmallVariance:
					finalPitch += Random.Range(k_smallVariances[0], k_smallVariances[1]);
					break;
				default:
					break;
			}
			return finalPitch;
		}

		public bool IsLooping()
		{
			return m_playMode == AudioPlayMode.Looping;
		}

		/// <summary>
		/// Checks each stored path against the given array, but not the given array's extra
		/// entries, so stored {a} matched against {a, b} passes.
		/// </summary>
		public bool HasSameResourcePaths(string[] resourcePaths)
		{
			bool retSame = true;
			for (int i = m_audioClipPaths.Length - 1; i >= 0; --i)
			{
				if (!(ArrayUtils.Contains(resourcePaths, m_audioClipPaths[i])))
				{
					retSame = false;
					break;
				}
			}
			return retSame;
		}

		public void AddBankReference(string identifier)
		{
			m_bankReferences.Add(identifier);
		}

		public void RemoveReference(string identifier)
		{
			m_bankReferences.Remove(identifier);
		}
		
		public int GetNumberReferences()
		{
			return m_bankReferences.Count;
		}
		
		public bool HasBankReference(string identifier)
		{
			return m_bankReferences.Contains(identifier);
		}
		
		/// <summary>
		/// With several clips, an immediate repeat is avoided by stepping to the next index: with 3
		/// clips, a last pick of 2 and a new pick of 2 gives 0. Because m_lastSelectionIndex starts
		/// at 0, the first call never returns index 0 when there are several clips.
		/// </summary>
		public AudioClip GetRandomClip()
		{
			int clipCount = m_audioClips.Count;
			int selectionIndex = Random.Range(0, clipCount);
			if (clipCount > 1)
			{
				if (m_lastSelectionIndex == selectionIndex)
				{
					selectionIndex = (selectionIndex + 1) % clipCount;
				}
			}

			m_lastSelectionIndex = selectionIndex;

			return m_audioClips[selectionIndex];
		}
		
		/// <summary>
		/// Only empties the list of clip references; the record itself is kept.
		/// </summary>
		public void CleanUp()
		{
			m_audioClips.Clear();
		}

		/// <summary>
		/// Paths that fail to load are logged and skipped, so the list can be shorter than the path
		/// array.
		/// </summary>
		private List<AudioClip> LoadAudioClips(string[] paths)
		{
			var outClips = new List<AudioClip>();

			for (int i = 0; i < paths.Length; ++i)
			{
				AudioClip audioClip = Resources.Load<AudioClip>(paths[i]);
				if (audioClip != null)
				{
					outClips.Add(audioClip);
				}
				else
				{
					Debug.LogErrorFormat("cannot load AudioClip {0}", paths[i]);
				}
			}

			return outClips;
		}
	}
	
	/// <summary>
	/// One live playback of a LoadedAudioClip on a pooled source; it counts against the record's
	/// instance limit from construction until CleanUp.
	/// </summary>
	public sealed class PlayingAudioClip
	{
		/// <summary>
		/// Linear map from x (time) to y (volume): with x from 10 to 12 and y from 0.8 to 0, x = 11
		/// gives 0.4, and any x past 12 holds 0.
		/// </summary>
		private class VolumeTransition
		{
			private float m_fromX;
			private float m_toX;
			private float m_currentX;

			private float m_fromY;
			private float m_toY;
			private Vector2 m_extends;

			public VolumeTransition(float fromX, float toX, float fromY, float toY)
			{
				m_fromX = fromX;
				m_toX = toX;
				m_currentX = fromX;
				m_fromY = fromY;
				m_toY = toY;

				m_extends.x = m_toX - m_fromX;
				m_extends.y = m_toY - m_fromY;
			}

			public float UpdateWithDeltaX(float deltaX)
			{
				return UpdateWithAbsX(m_currentX + deltaX);
			}

			public bool IsFinished()
			{
				return GetNormalisedX(m_currentX) >= 1f;
			}

			private float UpdateWithAbsX(float absX)
			{
				m_currentX = absX;
				return m_fromY + Mathf.Clamp(GetNormalisedX(m_currentX), 0f, 1f) * m_extends.y;
			}

			/// <summary>
			/// A zero-length span counts as already complete. Otherwise this is the fraction of the
			/// span covered, forced to exactly 1 once a full span has passed, so the modulo never
			/// wraps a finished transition back toward 0.
			/// </summary>
			private float GetNormalisedX(float currentX)
			{
				float retNormX = 0f;
				if (Mathf.Approximately(m_fromX, m_toX))
				{
					retNormX = 1f;
				}
				else
				{
					float currXInSpan = (currentX - m_fromX) % m_extends.x;
					float currXDist = currentX - m_fromX;
					int loopCount = Mathf.FloorToInt(currXDist / m_extends.x);
					if (loopCount >= 1)
					{
						currXInSpan = m_extends.x;
					}
					retNormX = currXInSpan / m_extends.x;
				}

				return retNormX;
			}
		}

		private Action m_volumeCallback;
		private VolumeTransition m_volumeTransition;
		private LoadedAudioClip m_audioClipData;

		public PlayingAudioClip(int id, LoadedAudioClip audioClip, PooledAudioSource audioSource)
		{
			m_id = id;
			m_audioClipData = audioClip;
			m_pooledAudioSource = audioSource;

			m_audioClipData.AddPlayingInstance(m_id);
		}

		public int m_id { get; private set; }
		public string m_audioClipId { get { return m_audioClipData.m_id; } }
		public PooledAudioSource m_pooledAudioSource { get; private set; }
		public bool m_isMuted { get { return m_pooledAudioSource.m_isMuted; } }

		/// <summary>
		/// Starts from the current volume at scaled Time.time and replaces any transition in
		/// progress together with its callback, which is then never called. A duration of 0 jumps
		/// to the target on the next Update.
		/// </summary>
		public void TransitionVolume(float duration, float targetVolume, Action callback = null)
		{
			float currTime = Time.time;
			m_volumeTransition = new VolumeTransition(currTime, currTime + duration, GetVolume(), targetVolume);
			m_volumeCallback = callback;
		}

		/// <summary>
		/// Frees this instance's slot on its LoadedAudioClip and drops its references; afterwards
		/// its methods would dereference null.
		/// </summary>
		public void CleanUp()
		{
			m_volumeTransition = null;
			m_audioClipData.RemovePlayingInstance(m_id);
			m_id = int.MinValue;
			m_audioClipData = null;
			m_pooledAudioSource = null;
		}

		public void Update()
		{
			UpdateVolumeTransition();
		}

		public bool IsPlaying()
		{
			return m_pooledAudioSource.IsPlaying();
		}

		public float GetVolume()
		{
			return m_pooledAudioSource.GetVolume();
		}

		public void SetVolume(float volume)
		{
			m_pooledAudioSource.SetVolume(volume);
		}

		public void SetPosition(Vector3 position)
		{
			m_pooledAudioSource.SetPosition(position);
		}

		public bool IsLooping()
		{
			return m_audioClipData.IsLooping();
		}

		public void Mute()
		{
			m_pooledAudioSource.Mute();
		}

		public void Unmute()
		{
			m_pooledAudioSource.Unmute();
		}

		/// <summary>
		/// Advances by Time.deltaTime, the same scaled clock used in TransitionVolume. The fields
		/// are cleared before the callback runs, so the callback can start a new transition without
		/// it being discarded.
		/// </summary>
		private void UpdateVolumeTransition()
		{
			if (m_volumeTransition != null)
			{
				SetVolume(m_volumeTransition.UpdateWithDeltaX(Time.deltaTime));

				if (m_volumeTransition.IsFinished())
				{
					Action finishedCallback = m_volumeCallback;
					m_volumeTransition = null;
					m_volumeCallback = null;
					if (finishedCallback != null)
					{
						finishedCallback();
					}
				}
			}
		}
	}

	/// <summary>
	/// Wraps one Unity AudioSource for pooling; m_volume keeps the requested volume while muting
	/// forces the source's volume to 0, so unmuting can restore it.
	/// </summary>
	public sealed class PooledAudioSource : PooledItem
	{
		public struct PlayArgs
		{
			public AudioClip m_audioClip;
			public bool m_is3D;
			public Vector3 m_position;
			public float m_volume;
			public bool m_isLooped;
			public float m_pitch;
			public int m_samples;
			public bool m_isMuted;
		}

		private AudioSource m_audioSource;
		private float m_volume = 1f;

		public bool m_isMuted { get;  private set; }

		/// <summary>
		/// Returns the source to an idle, deactivated state when the pool reclaims it, and resets
		/// the wrapper's mute flag and volume too.
		/// </summary>
		protected override void OnReset()
		{
			m_isMuted = false;
			m_volume = 1f;

			if (m_audioSource != null)
			{
				m_audioSource.Stop();
				m_audioSource.clip = null;
				m_audioSource.volume = 0f;
				m_audioSource.loop = false;
				m_audioSource.pitch = 0f;
				m_audioSource.gameObject.transform.position = Vector3.zero;
				m_audioSource.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The wrapper's volume starts from the source's current volume.
		/// </summary>
		public void AssignAudioSource(AudioSource audioSource)
		{
			m_audioSource = audioSource;
			m_volume = m_audioSource.volume;
		}

		/// <summary>
		/// Does nothing beyond logging if the source or the clip is missing.
		/// </summary>
		public void Play(PlayArgs args)
		{
			if (m_audioSource == null)
			{
				Debug.LogError("Audio source does not exist");
				return;
			}

			if (args.m_audioClip == null)
			{
				Debug.LogError("PlayArgs audio clip is null");
				return;
			}

			m_audioSource.gameObject.SetActive(true);
			m_audioSource.gameObject.transform.position = args.m_position;

			m_volume = args.m_volume;
			m_isMuted = args.m_isMuted;
			m_audioSource.volume = !m_isMuted ? m_volume : 0f;
			m_audioSource.clip = args.m_audioClip;
			m_audioSource.loop = args.m_isLooped;
			m_audioSource.pitch = args.m_pitch;
			// A spatialBlend of 1 is fully 3D and 0 is fully 2D.
			m_audioSource.spatialBlend = args.m_is3D ? 1f : 0f;
			m_audioSource.Play();

			// The start offset is applied only if it lies inside the clip, so 48000 on a
			// 44100-sample clip is ignored and playback starts at the beginning.
			if (m_audioSource.clip.samples > args.m_samples)
			{
				m_audioSource.timeSamples = args.m_samples;
			}
		}

		public float GetVolume()
		{
			return m_volume;
		}

		/// <summary>
		/// While muted, only the stored volume changes; it reaches the source on Unmute.
		/// </summary>
		public void SetVolume(float volume)
		{
			m_volume = volume;
			if (!m_isMuted)
			{
				m_audioSource.volume = m_volume;
			}
		}

		public void SetPosition(Vector3 position)
		{
			m_audioSource.gameObject.transform.position = position;
		}

		public bool IsPlaying()
		{
			return m_audioSource.isPlaying;
		}

		public void Mute()
		{
			m_isMuted = true;
			m_audioSource.volume = 0f;
		}

		public void Unmute()
		{
			m_isMuted = false;
			m_audioSource.volume = m_volume;
		}
	}
}
