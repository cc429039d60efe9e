using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// MovingComponent - Translates a gameobject by a displacement through the inspector. One loop
	/// is a single leg from the start position to start plus displacement; the sequence's loop
	/// type decides how it comes back (Yoyo glides back, Restart jumps back).
	/// </summary>
	public class MovingComponent : SequenceComponent
	{
		[Header("Moving Component properties")]
		[SerializeField]
		private float m_moveTime = 1.0f;
		[SerializeField]
		private Vector3 m_displacement = Vector3.right;

		private Vector3 m_initialPosition = Vector3.zero;

		#region SequenceComponent implementation

		protected override void InitialiseInternal()
		{
			// Captured once, so every rebuilt sequence starts from the same place.
			m_initialPosition = transform.localPosition;
		}

		protected override void InitialiseTweeners()
		{
			// A rebuilt sequence (after a completing Stop) starts again from the initial position.
			transform.localPosition = m_initialPosition;

			Tweener tween = transform.DOLocalMove(m_initialPosition + m_displacement, m_moveTime).SetEase(m_ease);
			m_tweeners.Add(tween);
		}

		#endregion
	}
}
