using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// Base of the looping tween components (scaling, waving). A subclass adds its tweeners in
	/// InitialiseTweeners; they are appended one after another into a sequence that loops
	/// forever. The component plays from Start unless Stop was called first.
	/// </summary>
	public abstract class SequenceComponent : MonoBehaviour
	{
		[Header("Sequence Component properties")]
		[SerializeField]
		protected Ease m_ease = Ease.InOutSine;
		/// <summary>
		/// Yoyo plays the tweeners forward and then backward, so a single scale tween pulses
		/// smoothly instead of snapping back at the end of each loop.
		/// </summary>
		[SerializeField]
		private LoopType m_loopType = LoopType.Yoyo;

		protected List<Tweener> m_tweeners = new List<Tweener>();

		private Sequence m_sequence = null;
		private bool m_initialised = false;
		private bool m_stopRequested = false;

		#region MonoBehaviour callbacks

		private void Start()
		{
			Initialise();

			// A Stop before Start (for example from a view hiding an off-screen object) keeps the
			// component still until Play is called.
			if (!m_stopRequested)
			{
				Play();
			}
		}

		private void OnDestroy()
		{
			TweenUtils.Stop(m_sequence, false);
			m_sequence = null;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Captures the starting state once; later calls do nothing.
		/// </summary>
		public void Initialise()
		{
			if (!m_initialised)
			{
				m_initialised = true;
				InitialiseInternal();
			}
		}

		/// <summary>
		/// Builds the sequence the first time, or after a completing Stop, and plays it; a paused
		/// sequence carries on from where it stopped.
		/// </summary>
		public void Play()
		{
			Initialise();
			m_stopRequested = false;

			if (m_sequence == null || !m_sequence.IsActive())
			{
				BuildSequence();
			}

			m_sequence.Play();
		}

		/// <summary>
		/// Without complete the sequence is only paused, so the object stays where it is and Play
		/// resumes it. With complete the sequence jumps to its end and is killed.
		/// </summary>
		public void Stop(bool complete)
		{
			m_stopRequested = true;

			if (m_sequence != null)
			{
				if (complete)
				{
					TweenUtils.Stop(m_sequence, true);
					m_sequence = null;
				}
				else if (m_sequence.IsActive())
				{
					m_sequence.Pause();
				}
			}
		}

		#endregion

		#region Abstract methods

		/// <summary>
		/// Records the state the tweens start from.
		/// </summary>
		protected abstract void InitialiseInternal();

		/// <summary>
		/// Adds the tweeners of one loop to m_tweeners, in the order they play.
		/// </summary>
		protected abstract void InitialiseTweeners();

		#endregion

		#region Private methods

		private void BuildSequence()
		{
			TweenUtils.Stop(m_sequence, false);

			m_tweeners.Clear();
			InitialiseTweeners();

			m_sequence = DOTween.Sequence();
			for (int i = 0; i < m_tweeners.Count; ++i)
			{
				m_sequence.Append(m_tweeners[i]);
			}
			m_sequence.SetLoops(-1, m_loopType);
		}

		#endregion
	}
}
