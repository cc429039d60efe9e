using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// CameraZoomComponent
	/// 
	/// How to use:
	/// 
	/// > Place this component on a gameObject in your scene attached to a camera.
	/// > Set the MoveDirection to the direction you want to move.
	/// > Set the Bounds to a minimum/maxmimum distance to move from the starting position.
	/// > Set the Pinch scalar to determine how fast/slow this component zooms.
	/// </summary>
	[RequireComponent(typeof(PinchableComponent))]
	public class CameraZoomComponent : MonoBehaviour
	{
		private const string k_mouseWheelAxis = "Mouse ScrollWheel";

		[SerializeField]
		[Tooltip("Uses the current main camera if null")]
		private Camera m_camera = null;
		[SerializeField]
		private Vector3 m_moveDirection = Vector3.forward;
		[SerializeField]
		private RangeFloat m_movementBounds = new RangeFloat(-1.0f, 1.0f);
		[SerializeField]
		private float m_movementScalar = 10.0f;
		[SerializeField]
		private float m_scrollWheelScalar = 5.0f;

		private Transform m_cameraTransform = null;
		private PinchableComponent m_pinchable = null;

		/// <summary>
		/// Accumulated offset along m_moveDirection from the start position, kept within
		/// m_movementBounds.
		/// </summary>
		private float m_movementTotal = 0;

		#region Monobehaviour callbacks

		private void Awake()
		{
			m_moveDirection.Normalize();

			m_pinchable = GetComponent<PinchableComponent>();
			m_pinchable.OnPinchZoom += OnPinchZoom;
		}

		private void Start()
		{
			if (m_camera == null)
			{
				m_camera = Camera.main;
			}
			// If no camera is assigned and there is no main camera, this throws, and zoom will
			// fail later.
			m_cameraTransform = m_camera.transform;
		}

		private void OnDestroy()
		{
			if (m_pinchable != null)
			{
				m_pinchable.OnPinchZoom -= OnPinchZoom;
			}
		}

		private void Update()
		{
			// Mouse wheel zoom
			if (Input.mousePresent)
			{
				float mouseDelta = Input.GetAxis(k_mouseWheelAxis);
				if (mouseDelta != 0)
				{
					// Wheel input takes the same path as a pinch, scaled as if it were a pixel
					// distance.
					OnPinchZoom(mouseDelta * m_scrollWheelScalar);
				}
			}
		}

		#endregion

		#region Callbacks

		private void OnPinchZoom(float pixelDistance)
		{
			// Work out how far to move world space
			float movementDistance = m_movementScalar * ScreenUtils.PixelsToCentimerers(pixelDistance);

			// Calculate the distance change
			movementDistance = Mathf.Clamp(m_movementTotal + movementDistance, m_movementBounds.Lower, m_movementBounds.Upper) - m_movementTotal;
			m_movementTotal += movementDistance;

			// Move
			m_cameraTransform.position += m_moveDirection * movementDistance;
		}

		#endregion
	}
}
