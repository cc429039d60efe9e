using UnityEngine;


namespace Goth
{
	/// <summary>
	/// The tutorial highlight overlay (the ObjectHighlighting prefab): a darkening overlay that
	/// also catches every tap, and a camera that draws the highlight layer on top of it. The
	/// highlight camera follows the scene's main camera, so highlighted scene objects appear
	/// exactly where the main camera shows them.
	/// </summary>
	public sealed class ObjectHighlightView : MonoBehaviour
	{
		[SerializeField]
		Camera m_highlightCamera = null;

		[SerializeField]
		ObjectHighlightInputCapture m_inputCapture = null;


		Camera m_mainCamera;


		public Camera HighlightCamera
		{
			get { return m_highlightCamera; }
		}


		public ObjectHighlightInputCapture InputCapture
		{
			get { return m_inputCapture; }
		}


		/// <summary>
		/// Binds the highlight camera to the scene camera and starts hidden. mainCamera may be
		/// null or gone (a camera from an earlier scene); the scene's main camera is used then.
		/// </summary>
		public void Initialise(Camera mainCamera)
		{
			m_mainCamera = mainCamera;

			SetActive(false);
		}


		/// <summary>
		/// Shows or hides the overlay and its camera together; while hidden nothing is drawn and no
		/// tap is caught.
		/// </summary>
		public void SetActive(bool state)
		{
			if (state)
			{
				// Matched before the first frame is drawn, so the highlight never shows offset.
				SyncCamera();
			}

			gameObject.SetActive(state);
		}


		void LateUpdate()
		{
			// The main camera moves and zooms during play, so the match is kept every frame.
			SyncCamera();
		}


		void SyncCamera()
		{
			var sourceCamera = m_mainCamera != null ? m_mainCamera : Camera.main;
			if (sourceCamera == null || sourceCamera == m_highlightCamera)
			{
				return;
			}

			var highlightTransform = m_highlightCamera.transform;
			highlightTransform.position = sourceCamera.transform.position;
			highlightTransform.rotation = sourceCamera.transform.rotation;

			m_highlightCamera.orthographic = sourceCamera.orthographic;
			m_highlightCamera.orthographicSize = sourceCamera.orthographicSize;
			m_highlightCamera.fieldOfView = sourceCamera.fieldOfView;
			m_highlightCamera.nearClipPlane = sourceCamera.nearClipPlane;
			m_highlightCamera.farClipPlane = sourceCamera.farClipPlane;

			// Drawn after the main camera, so the highlighted objects land on top of the overlay.
			m_highlightCamera.depth = sourceCamera.depth + 1;
		}
	}
}
