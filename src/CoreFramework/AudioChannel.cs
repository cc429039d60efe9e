using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// One mixer channel, such as music or UI. It owns a fixed pool of AudioSources under its
	/// container, one per sound it can play at once, and the handles of the sounds now playing.
	/// Its id is a single bit so AudioService can address channels in bitfields.
	/// </summary>
	public sealed class AudioChannel
	{
		#region Constants
		private const string k_audioSourceNameFormat = "{0}AudioSource{1}";
		#endregion

		#region Static
		/// <summary>
		/// Shared by every channel, so each PlayingAudioClip gets an id no other one has.
		/// </summary>
		private static int s_nextPlayingId = 0;
		#endregion

		#region Fields
		private Pool<PooledAudioSource> m_audioSourcePool;
		/// <summary>
		/// Oldest first. When the channel is full, the oldest sound gives its source to the new
		/// one.
		/// </summary>
		private List<AudioAdapter> m_playingAdapters = new List<AudioAdapter>();
		/// <summary>
		/// Update walks a copy, because a finished fade-out stops its sound and so removes it from
		/// m_playingAdapters during the walk.
		/// </summary>
		private List<AudioAdapter> m_updateAdapters = new List<AudioAdapter>();
		#endregion

		#region Constructor
		/// <summary>
		/// A limit below 1 still gives the channel one source. The volume is kept within 0 to 1.
		/// </summary>
		public AudioChannel(int id, string name, int limit, float volume, Transform container)
		{
			m_id = id;
			m_name = name;
			m_limit = Mathf.Max(1, limit);
			m_volume = Mathf.Clamp01(volume);
			m_isMuted = false;

			m_audioSourcePool = new Pool<PooledAudioSource>(name, m_limit, false, CreateAudioSource, container);
		}
		#endregion

		#region Properties
		public int m_id { get; private set; }
		public string m_name { get; private set; }
		public int m_limit { get; private set; }
		public float m_volume { get; private set; }
		public bool m_isMuted { get; private set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Advances fades and gives back the sources of sounds that have finished playing.
		/// </summary>
		public void Update()
		{
			m_updateAdapters.Clear();
			m_updateAdapters.AddRange(m_playingAdapters);
			for (int i = 0; i < m_updateAdapters.Count; ++i)
			{
				AudioAdapter audioAdapter = m_updateAdapters[i];
				audioAdapter.Update();

				if (audioAdapter.IsValid() && !audioAdapter.IsPlaying())
				{
					ReleaseAudioAdapter(audioAdapter);
				}
			}
			m_updateAdapters.Clear();
		}

		/// <summary>
		/// Stops everything and resets every pooled source, leaving the channel as it was created.
		/// </summary>
		public void ResetAudioChannel()
		{
			Stop();
			m_audioSourcePool.PoolReset();
		}

		/// <summary>
		/// Returns null when the clip may not play again yet (repeat time or instance limit) or has
		/// no source. A full channel first stops its oldest sound.
		/// </summary>
		public AudioAdapter PlayAudioClip(LoadedAudioClip audioClipData, bool is3D, Vector3 position, int timeSamples)
		{
			if (!audioClipData.CanPlayMoreInstances())
			{
				return null;
			}

			if (m_playingAdapters.Count >= m_limit)
			{
				ReleaseAudioAdapter(m_playingAdapters[0]);
			}

			PooledAudioSource pooledAudioSource = m_audioSourcePool.GetItem() as PooledAudioSource;
			if (pooledAudioSource == null)
			{
				Debug.LogWarningFormat("Audio channel {0} has no free audio source for {1}", m_name, audioClipData.m_id);
				return null;
			}

			PooledAudioSource.PlayArgs playArgs = new PooledAudioSource.PlayArgs();
			playArgs.m_audioClip = audioClipData.GetRandomClip();
			playArgs.m_is3D = is3D;
			playArgs.m_position = position;
			playArgs.m_volume = audioClipData.m_volume * m_volume;
			playArgs.m_isLooped = audioClipData.IsLooping();
			playArgs.m_pitch = audioClipData.GetPitchVariance();
			playArgs.m_samples = timeSamples;
			playArgs.m_isMuted = m_isMuted;
			pooledAudioSource.Play(playArgs);

			PlayingAudioClip playingAudioClip = new PlayingAudioClip(++s_nextPlayingId, audioClipData, pooledAudioSource);
			AudioAdapter audioAdapter = new AudioAdapter(this, audioClipData, playingAudioClip);
			m_playingAdapters.Add(audioAdapter);

			return audioAdapter;
		}

		public List<AudioAdapter> GetAudioAdaptersWithAudioClip(LoadedAudioClip audioClipData)
		{
			var retAudioAdapters = new List<AudioAdapter>();
			for (int i = 0; i < m_playingAdapters.Count; ++i)
			{
				if (m_playingAdapters[i].m_audioClipId == audioClipData.m_id)
				{
					retAudioAdapters.Add(m_playingAdapters[i]);
				}
			}
			return retAudioAdapters;
		}

		public void StopAudioWithClipData(LoadedAudioClip audioClipData)
		{
			for (int i = m_playingAdapters.Count - 1; i >= 0; --i)
			{
				if (m_playingAdapters[i].m_audioClipId == audioClipData.m_id)
				{
					ReleaseAudioAdapter(m_playingAdapters[i]);
				}
			}
		}

		public void StopAudioAdapter(AudioAdapter audioAdapter)
		{
			if (m_playingAdapters.Contains(audioAdapter))
			{
				ReleaseAudioAdapter(audioAdapter);
			}
		}

		public void Stop()
		{
			for (int i = m_playingAdapters.Count - 1; i >= 0; --i)
			{
				ReleaseAudioAdapter(m_playingAdapters[i]);
			}
		}

		/// <summary>
		/// Sounds started while the channel is muted start silent.
		/// </summary>
		public void Mute()
		{
			m_isMuted = true;
			ApplyMuteToAll();
		}

		/// <summary>
		/// Sounds muted through their own handle stay silent.
		/// </summary>
		public void Unmute()
		{
			m_isMuted = false;
			ApplyMuteToAll();
		}

		/// <summary>
		/// Every playing sound is set to its own volume times the new channel volume, which also
		/// ends any fade in progress.
		/// </summary>
		public void SetVolume(float volume)
		{
			m_volume = Mathf.Clamp01(volume);
			for (int i = 0; i < m_playingAdapters.Count; ++i)
			{
				m_playingAdapters[i].ApplyChannelVolume();
			}
		}
		#endregion

		#region Private Methods
		private void ApplyMuteToAll()
		{
			for (int i = 0; i < m_playingAdapters.Count; ++i)
			{
				m_playingAdapters[i].ApplyMute();
			}
		}

		private void ReleaseAudioAdapter(AudioAdapter audioAdapter)
		{
			m_playingAdapters.Remove(audioAdapter);
			PooledAudioSource pooledAudioSource = audioAdapter.Release();
			if (pooledAudioSource != null)
			{
				// Returning the item resets it, which stops the AudioSource and hides its object.
				pooledAudioSource.ReturnToPool();
			}
		}

		/// <summary>
		/// Creation delegate for the pool: one inactive GameObject with an AudioSource per item,
		/// parented under the channel's container.
		/// </summary>
		private void CreateAudioSource(PooledAudioSource pooledAudioSource, Dictionary<string, object> data)
		{
			object itemIndex = data[PooledObjectsService.k_keyItemIndex];
			Transform container = data[PooledObjectsService.k_keyPoolContainer] as Transform;

			GameObject audioSourceObject = new GameObject(string.Format(k_audioSourceNameFormat, m_name, itemIndex));
			AudioSource audioSource = audioSourceObject.AddComponent<AudioSource>();

			pooledAudioSource.Initialise(audioSourceObject, container);
			pooledAudioSource.AssignAudioSource(audioSource);
			audioSourceObject.SetActive(false);
		}
		#endregion
	}
}
