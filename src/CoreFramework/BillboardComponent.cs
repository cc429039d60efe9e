/*
 * Turns the object every frame so its forward axis points straight away from the chosen camera.
 */
using UnityEngine;

namespace CoreFramework
{
	public class BillboardComponent : MonoBehaviour
	{
		/// <remarks>
		/// Null will default to Camera.main
		/// </remarks>
		[SerializeField]
		[Tooltip("Null will default to Camera.main")]
		private Camera m_targetCamera;

		private Transform m_transform;

		private void Awake()
		{
			if (m_targetCamera == null)
			{
				m_targetCamera = Camera.main;
			}

			m_transform = transform;
		}

		private void Update()
		{ 
			// Mirrors the camera through the object: with the object at (0,0,0) and the camera at
			// (0,0,-10), the point is (0,0,10).
			Vector3 lookAtPoint = m_transform.position - (m_targetCamera.transform.position - m_transform.position);
			m_transform.LookAt(lookAtPoint);
		}

		public void SetTargetCamera(Camera targetCamera)
		{
			m_targetCamera = targetCamera;
		}
	}
}
