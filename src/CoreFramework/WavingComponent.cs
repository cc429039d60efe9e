/*
 * Moves the object back and forth along a displacement, as a loop split into two equal tweens.
 * InitialiseInternal records the starting local position, and InitialiseTweeners uses it, so the
 * position must be captured before the tweeners are built.
 */
using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	public class WavingComponent : SequenceComponent
	{
		[SerializeField] bool m_proportional;
		[Header("Waving Component properties")]
		[SerializeField] float m_loopTime = 1f;
		[SerializeField] Vector3 m_displacement = Vector3.up;

		Vector3 m_initialPosition = Vector3.zero;

		protected override void InitialiseInternal()
		{
			m_initialPosition = transform.localPosition;
		}

		protected override void InitialiseTweeners()
		{
			Vector3 target;
			if(m_proportional)
			{
				// Proportional mode multiplies each axis, so the result is a position, not an
				// offset: an initial position of (2,4,0) with a displacement of (1,0.5,1) gives
				// (2,2,0).
				target = Vector3.Scale(m_initialPosition, m_displacement);
			}
			else
			{
				target = m_initialPosition + m_displacement;
			}

			// Each leg takes half the loop time: a 1 second loop gives 0.5 s out and 0.5 s back.
			float halfLoopTime = m_loopTime * 0.5f;
			m_tweeners.Add(transform.DOLocalMove(target, halfLoopTime).SetEase(m_ease));
			m_tweeners.Add(transform.DOLocalMove(m_initialPosition, halfLoopTime).SetEase(m_ease));
		}
	}
}
