// Stand-in for the Unity engine (UnityEngine): Camera, which renders nothing but maps screen, viewport and world points for real.
using System;

namespace UnityEngine
{
    /// <summary>A camera draws nothing here. Its projection (orthographic or perspective) is kept
    /// and the point conversions are computed from its transform and the Screen size. A new
    /// camera is orthographic with size 5, as the cameras of this 2D game are.</summary>
    public class Camera : Behaviour
    {
        private const string k_mainCameraTag = "MainCamera";

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }

        /// <summary>The first enabled camera tagged "MainCamera"; when none is tagged (objects
        /// built in code rather than loaded from scenes), the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                foreach (Camera camera in cameras)
                {
                    if (camera.CompareTag(k_mainCameraTag))
                    {
                        return camera;
                    }
                }
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        /// <summary>The enabled cameras on active objects.</summary>
        public static Camera[] allCameras
        {
            get { return Array.FindAll(FindObjectsOfType<Camera>(), c => c != null && c.isActiveAndEnabled); }
        }

        public int pixelWidth
        {
            get { return Math.Max(1, Screen.width); }
        }

        public int pixelHeight
        {
            get { return Math.Max(1, Screen.height); }
        }

        /// <summary>Width over height: pixelWidth / pixelHeight (the camera draws to the whole screen).</summary>
        public float aspect
        {
            get { return (float)pixelWidth / pixelHeight; }
        }

        #region Conversions

        /// <summary>Half the height of the view at a distance along the camera's forward axis.</summary>
        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            float halfWidth = halfHeight * aspect;
            if (halfHeight == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
        }

        /// <summary>A viewport point (0..1 across the camera's view, z the distance along its
        /// forward axis) to world space.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewportPoint(position);
            viewport.z = nearClipPlane;
            Vector3 origin = ViewportToWorldPoint(viewport);
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        #endregion
    }
}
