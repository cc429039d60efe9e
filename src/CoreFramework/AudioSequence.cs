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
		private bool m_is3D;
		private Vector3 m_position;
		private AudioService m_audioService;
		#endregion

		#region Constructor
		public AudioSequence(AudioSequenceDesc descriptor, bool is3D, Vector3 position, AudioService audioService)
		{
			m_is3D = is3D;
			m_position = position;
			m_audioService = audioService;

			Sequence sequence = DOTween.Sequence();
			for (int i = 0; i < descriptor.m_steps.Count; ++i)
			{
				AudioSequenceDesc.Step step = descriptor.m_steps[i];
				sequence.AppendInterval(step.m_delay);
				sequence.AppendCallback(() => PlayStep(step.m_soundId));
			}
			sequence.Play();
		}
		#endregion

		#region Private Methods
		private void PlayStep(string soundId)
		{
			if (m_is3D)
			{
				m_audioService.Play3DSound(soundId, m_position);
			}
			else
			{
				m_audioService.Play2DSound(soundId);
			}
		}
		#endregion
	}
}
