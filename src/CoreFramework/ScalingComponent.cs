using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// ScalingComponent - Scales a gameobject through the inspector
	/// </summary>
	public class ScalingComponent : SequenceComponent
	{
		[SerializeField]
		private bool m_proportional = false;

		[Header("Scaling Component properties")]
		[SerializeField]
		private float m_loopTime = 1.0f;
		[SerializeField]
		private Vector3 m_targetScale = new Vector3(2.0f, 2.0f, 2.0f);

		private Vector3 m_initialScale = Vector3.one;
		private Vector3 m_sequenceScale = Vector3.one;

		#region SequenceComponent implementation

		protected override void InitialiseInternal()
		{
			// Captured once, so proportional scaling is always based on the scale at
			// initialisation.
			m_initialScale = transform.localScale;
		}

		protected override void InitialiseTweeners()
		{
			// Get the scale we need
			if (m_proportional)
			{
				// Example: initial (1,2,1) times target (2,2,2) gives (2,4,2).
				m_sequenceScale = Vector3.Scale(m_initialScale, m_targetScale);
			}
			else
			{
				m_sequenceScale = m_targetScale;
			}

			// Add the tweens to the sequence
			Tweener tween = transform.DOScale(m_sequenceScale, m_loopTime).SetEase(m_ease);
			m_tweeners.Add(tween);
		}

		#endregion
	}
}
