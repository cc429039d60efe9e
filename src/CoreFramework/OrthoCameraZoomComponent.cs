/*
 * Zooms an orthographic camera by turning pinch distances and mouse wheel movement into changes of
 * its orthographic size, clamped to a size range. Pinch events arrive through the
 * PinchableComponent subscription made in Awake and removed in OnDestroy, and the wheel feeds the
 * same handler in Update. The size is tracked in its own field, read from the camera once in
 * Start.
 */
using UnityEngine;

namespace CoreFramework
{
	/// <summary>
	/// OrthoCameraZoomComponent - Zooms an orthographic camera
	/// </summary>
	[RequireComponent(typeof(PinchableComponent))]
	public class OrthoCameraZoomComponent : MonoBehaviour
	{
		private const string k_mouseWheelAxis = "Mouse ScrollWheel";

		[SerializeField]
		[Tooltip("Uses the current main camera if null")]
		private Camera m_camera = null;
		[SerializeField]
		private RangeFloat m_sizeBounds = new RangeFloat(2.0f, 20.0f);
		[SerializeField]
		private float m_zoomScalar = 10.0f;
		[SerializeField]
		private float m_scrollWheelScalar = 5.0f;

		private PinchableComponent m_pinchable = null;

		private float m_currentSize = 0;

		#region Monobehaviour callbacks

		private void Awake()
		{
			m_pinchable = GetComponent<PinchableComponent>();
			m_pinchable.OnPinchZoom += OnPinchZoom;
		}

		private void Start()
		{
			if (m_camera == null)
			{
				m_camera = Camera.main;
			}

			m_currentSize = m_camera.orthographicSize;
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
					OnPinchZoom(mouseDelta * m_scrollWheelScalar);
				}
			}
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Positive distances shrink the size, zooming in. For example, with scalar 10 a 0.5 cm
		/// pinch gives -5, and from size 6 with bounds 2 to 20 the clamp cuts this to -4, ending at
		/// 2.
		/// </summary>
		private void OnPinchZoom(float pixelDistance)
		{
			// Work out how far to move world space
			float zoomAmount = -m_zoomScalar * ScreenUtils.PixelsToCentimerers(pixelDistance);

			// Calculate the distance change
			zoomAmount = Mathf.Clamp(m_currentSize + zoomAmount, m_sizeBounds.Lower, m_sizeBounds.Upper) - m_currentSize;
			m_currentSize += zoomAmount;

			// Update
			m_camera.orthographicSize = m_currentSize;
		}

		#endregion
	}
}
