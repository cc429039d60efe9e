using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// A running AudioSequenceDesc. It starts as soon as it is created: a tween sequence waits each
	/// step's delay and plays its sound through the AudioService, as a 2D sound or as a 3D sound at
	/// the given position.
	/// </summary>
	public sealed class AudioSequence
	{
		#region Fields
		private AudioSequenceDesc m_descriptor;
		private bool m_is3D;
		private Vector3 m_position;
		private AudioService m_audioService;

		private Sequence m_sequence;
		private List<AudioAdapter> m_playedAudio = new List<AudioAdapter>();
		#endregion

		#region Constructor
		public AudioSequence(AudioSequenceDesc descriptor, bool is3D, Vector3 position, AudioService audioService)
		{
			m_descriptor = descriptor;
			m_is3D = is3D;
			m_position = position;
			m_audioService = audioService;

			m_sequence = DOTween.Sequence();
			for (int i = 0; i < m_descriptor.m_steps.Count; ++i)
			{
				AudioSequenceDesc.Step step = m_descriptor.m_steps[i];
				m_sequence.AppendInterval(step.m_delay);
				m_sequence.AppendCallback(() => PlayStep(step.m_soundId));
			}
			m_sequence.Play();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// True once every step has played or the sequence was stopped. The sounds themselves may
		/// still be playing.
		/// </summary>
		public bool IsFinished()
		{
			return m_sequence == null || !m_sequence.IsActive();
		}

		/// <summary>
		/// Cancels the steps still to come and stops the sounds already started.
		/// </summary>
		public void Stop()
		{
			TweenUtils.Stop(m_sequence);
			m_sequence = null;

			for (int i = 0; i < m_playedAudio.Count; ++i)
			{
				m_playedAudio[i].Stop();
			}
			m_playedAudio.Clear();
		}
		#endregion

		#region Private Methods
		private void PlayStep(string soundId)
		{
			AudioAdapter audioAdapter = m_is3D ? m_audioService.Play3DSound(soundId, m_position) : m_audioService.Play2DSound(soundId);
			// A sound that is not loaded, or may not play yet, gives no handle.
			if (audioAdapter != null)
			{
				m_playedAudio.Add(audioAdapter);
			}
		}
		#endregion
	}
}
