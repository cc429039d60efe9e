/*
 * Moves this object each frame to the target's position plus an offset. The offset is the
 * inspector override, or else the gap measured when the target is set in Awake or SetTarget.
 */
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// FollowComponent - Forces a gameObject to follow a transform with a given offset
	/// </summary>
	public class FollowComponent : MonoBehaviour
	{
		[SerializeField]
		private Transform m_target;
		[SerializeField]
		private bool m_useOverrideOffset = false;
		[SerializeField]
		private Vector3 m_overrideOffset = Vector3.zero;
		[SerializeField]
		private bool m_startActive = true;

		private bool m_active;
		private Vector3 m_offset = Vector3.zero;
		private Transform m_transform = null;

		#region MonoBehaviour callbacks

		protected virtual void Awake()
		{
			m_transform = transform;

			if (m_target != null)
			{
				RecalculateOffset();
				// Following stays off without a target, so Update never reads a null target.
				m_active = m_startActive;
			}
			else if (m_startActive)
			{
				Debug.LogError("Target to follow is null but start active is set to true");
			}
		}

		protected virtual void Update()
		{
			if (m_active)
			{
				m_transform.position = m_target.position + m_offset;
			}
		}

		#endregion

		#region Public methods

		public void SetActive(bool active)
		{
			m_active = active;
		}

		public void SetTarget(Transform target)
		{
			if (target == null)
			{
				// The old target and offset are kept, so a later SetActive(true) follows them
				// again.
				m_active = false;
			}
			else
			{
				m_target = target;
				RecalculateOffset();
			}
		}

		#endregion

		#region Private methods

		private void RecalculateOffset()
		{
			if (m_useOverrideOffset)
			{
				m_offset = m_overrideOffset;
			}
			else
			{
				// For example, self at (0,5,-10) and target at the origin gives offset (0,5,-10).
				m_offset = m_transform.position - m_target.position;
			}
		}

		#endregion
	}
}
