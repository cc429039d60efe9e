using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// A caller's handle to one playing sound, returned by AudioService.Play2DSound and
	/// Play3DSound. It wraps the PlayingAudioClip its channel created. Once the sound has ended or
	/// been stopped, or its source was taken back by the channel, the handle is spent and every
	/// call on it does nothing.
	/// </summary>
	public sealed class AudioAdapter
	{
		#region Fields
		private AudioChannel m_channel;
		private LoadedAudioClip m_loadedAudioClip;
		private PlayingAudioClip m_playingAudioClip;
		/// <summary>
		/// PlayingAudioClip.CleanUp invalidates the clip's id, so comparing it with the id seen at
		/// creation tells whether the clip is still this handle's.
		/// </summary>
		private int m_playingId;
		/// <summary>
		/// The handle's own mute. The sound is silent while either this or its channel is muted, so
		/// unmuting a sound does not make it heard on a muted channel.
		/// </summary>
		private bool m_isMuted;
		#endregion

		#region Constructor
		public AudioAdapter(AudioChannel channel, LoadedAudioClip loadedAudioClip, PlayingAudioClip playingAudioClip)
		{
			m_channel = channel;
			m_loadedAudioClip = loadedAudioClip;
			m_playingAudioClip = playingAudioClip;
			m_playingId = playingAudioClip.m_id;
		}
		#endregion

		#region Properties
		public string m_audioClipId { get { return m_loadedAudioClip.m_id; } }
		#endregion

		#region Public Methods
		public bool IsValid()
		{
			return m_playingAudioClip != null && m_playingAudioClip.m_id == m_playingId;
		}

		public bool IsPlaying()
		{
			return IsValid() && m_playingAudioClip.IsPlaying();
		}

		/// <summary>
		/// Stops the sound at once and gives its source back to the channel.
		/// </summary>
		public void Stop()
		{
			if (IsValid())
			{
				m_channel.StopAudioAdapter(this);
			}
		}

		public void Mute()
		{
			m_isMuted = true;
			ApplyMute();
		}

		public void Unmute()
		{
			m_isMuted = false;
			ApplyMute();
		}

		public void SetPosition(Vector3 position)
		{
			if (IsValid())
			{
				m_playingAudioClip.SetPosition(position);
			}
		}

		/// <summary>
		/// Starts from silence and rises to targetVolume over the duration. With
		/// AudioService.k_unspecifiedVolume the target is the sound's own volume on its channel.
		/// </summary>
		public void FadeIn(float duration, float targetVolume = AudioService.k_unspecifiedVolume)
		{
			if (IsValid())
			{
				if (targetVolume < 0f)
				{
					targetVolume = GetDefaultVolume();
				}

				m_playingAudioClip.SetVolume(0f);
				m_playingAudioClip.TransitionVolume(duration, Mathf.Clamp01(targetVolume));
			}
		}

		/// <summary>
		/// Falls from the current volume to silence over the duration, then stops the sound.
		/// </summary>
		public void FadeOut(float duration)
		{
			if (IsValid())
			{
				m_playingAudioClip.TransitionVolume(duration, 0f, Stop);
			}
		}
		#endregion

		#region Channel Methods
		/// <summary>
		/// Advances a running fade; called by the channel once a frame.
		/// </summary>
		public void Update()
		{
			if (IsValid())
			{
				m_playingAudioClip.Update();
			}
		}

		/// <summary>
		/// Re-applies the combined mute of this handle and its channel.
		/// </summary>
		public void ApplyMute()
		{
			if (IsValid())
			{
				if (m_isMuted || m_channel.m_isMuted)
				{
					m_playingAudioClip.Mute();
				}
				else
				{
					m_playingAudioClip.Unmute();
				}
			}
		}

		/// <summary>
		/// Sets the sound back to its own volume times the channel's current volume.
		/// </summary>
		public void ApplyChannelVolume()
		{
			if (IsValid())
			{
				m_playingAudioClip.SetVolume(GetDefaultVolume());
			}
		}

		/// <summary>
		/// Cleans up the playing clip, which frees its instance slot on the loaded clip, and hands
		/// the source back for the channel to return to its pool. The handle is spent afterwards.
		/// </summary>
		public PooledAudioSource Release()
		{
			PooledAudioSource pooledAudioSource = null;
			if (IsValid())
			{
				pooledAudioSource = m_playingAudioClip.m_pooledAudioSource;
				m_playingAudioClip.CleanUp();
			}
			m_playingAudioClip = null;
			return pooledAudioSource;
		}
		#endregion

		#region Private Methods
		private float GetDefaultVolume()
		{
			return m_loadedAudioClip.m_volume * m_channel.m_volume;
		}
		#endregion
	}
}
