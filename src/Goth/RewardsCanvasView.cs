/*
 * Exposes the world positions of two serialized corner anchors, plus this GameObject's Canvas, for
 * placing reward notifications.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Simple class for anchoring rewards notifications
	/// </summary>
	public sealed class RewardsCanvasView : MonoBehaviour 
	{
		[SerializeField]
		private Transform m_topRightTransform;

		[SerializeField]
		private Transform m_topLeftTransform;


		private Canvas m_canvas;


		public Vector3 TopLeftPos
		{
			get { return m_topLeftTransform.position; }
		}

		public Vector3 TopRightPos
		{
			get { return m_topRightTransform.position; }
		}

		public Canvas Canvas
		{
			get { return m_canvas; }
		}

		void Awake()
		{
			// The Canvas property stays null before Awake runs or without a Canvas component.
			m_canvas = gameObject.GetComponent<Canvas>();
		}
	}
}
