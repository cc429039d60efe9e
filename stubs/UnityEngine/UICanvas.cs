// Stand-in for the Unity engine (UnityEngine): the UI-side types Canvas, RenderMode, CanvasGroup and RectTransformUtility.

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>
    /// A canvas draws nothing. It keeps its render mode, camera and sorting, which the UI
    /// raycaster and RectTransformUtility use. There is no canvas scaler: a screen-space canvas
    /// spans the screen one unit per pixel.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode m_renderMode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode
        {
            get { return m_renderMode; }
            set
            {
                m_renderMode = value;
                UpdateScreenRect();
            }
        }

        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>True when no canvas sits above this one in the hierarchy.</summary>
        public bool isRootCanvas
        {
            get { return FindCanvas(transform.parent) == null; }
        }

        /// <summary>The top canvas of this canvas's hierarchy (itself when it is the root).</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Canvas above = FindCanvas(transform.parent);
                while (above != null)
                {
                    root = above;
                    above = FindCanvas(above.transform.parent);
                }
                return root;
            }
        }

        /// <summary>The order the canvas sorts at: its own for a root or an overriding canvas,
        /// otherwise the order of the canvas above.</summary>
        internal int effectiveSortingOrder
        {
            get
            {
                Canvas canvas = this;
                while (!canvas.overrideSorting)
                {
                    Canvas above = FindCanvas(canvas.transform.parent);
                    if (above == null)
                    {
                        break;
                    }
                    canvas = above;
                }
                return canvas.sortingOrder;
            }
        }

        /// <summary>Sizes the root screen-space canvases to the screen.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
            {
                if (canvas != null)
                {
                    canvas.UpdateScreenRect();
                }
            }
        }

        /// <summary>A root screen-space canvas spans the screen: its rect is sized to it (the
        /// UI reads it through here, so a change of Screen size is picked up).</summary>
        internal void UpdateScreenRect()
        {
            RectTransform rect = transform as RectTransform;
            if (rect != null && m_renderMode != RenderMode.WorldSpace && isRootCanvas)
            {
                rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            }
        }

        /// <summary>The nearest canvas on the transform or above it, active or not.</summary>
        internal static Canvas FindCanvas(Transform from)
        {
            for (Transform current = from; current != null; current = current.parent)
            {
                Canvas canvas = current.GetComponent<Canvas>();
                if (canvas != null)
                {
                    return canvas;
                }
            }
            return null;
        }
    }

    /// <summary>Alpha and input switches for a UI hierarchy. Its alpha is kept, not drawn; its
    /// switches are honoured by buttons (interactable) and the UI raycaster (blocksRaycasts).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        private float m_alpha = 1f;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>True when every enabled group on the transform and above it allows the
        /// switch the selector reads.</summary>
        internal static bool AllGroupsAllow(Transform from, System.Func<CanvasGroup, bool> selector)
        {
            for (Transform current = from; current != null; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (group != null && group.enabled && !selector(group))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Screen-point conversions for rect transforms, computed for real in the plain way: under a
    /// screen-space canvas (overlay or camera) the screen is the canvas's space, one unit per
    /// pixel, with the screen's corner at the canvas rect's corner; under a world-space canvas, or
    /// none, the point is cast from the camera (or straight along +z when no camera is given)
    /// onto the rect's plane.
    /// </summary>
    public static class RectTransformUtility
    {
        private const float k_noCameraRayStartZ = -100f;

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null)
            {
                return false;
            }

            Canvas canvas = Canvas.FindCanvas(rect);
            if (canvas != null)
            {
                canvas = canvas.rootCanvas;
            }
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
            {
                canvas.UpdateScreenRect();
                Transform canvasTransform = canvas.transform;
                RectTransform canvasRect = canvasTransform as RectTransform;
                Vector2 pivot = canvasRect != null ? canvasRect.pivot : new Vector2(0.5f, 0.5f);
                Vector3 canvasPoint = new Vector3(screenPoint.x - Screen.width * pivot.x, screenPoint.y - Screen.height * pivot.y, 0f);
                worldPoint = canvasTransform.TransformPoint(canvasPoint);
                return true;
            }

            Ray ray = cam != null
                ? cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f))
                : new Ray(new Vector3(screenPoint.x, screenPoint.y, k_noCameraRayStartZ), Vector3.forward);
            return IntersectPlane(ray, rect, out worldPoint);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                Vector3 local = rect.InverseTransformPoint(worldPoint);
                localPoint = new Vector2(local.x, local.y);
                return true;
            }
            return false;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 localPoint;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint) && rect.rect.Contains(localPoint);
        }

        private static bool IntersectPlane(Ray ray, RectTransform rect, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
            if (distance < 0f)
            {
                return false;
            }
            worldPoint = ray.GetPoint(distance);
            return true;
        }
    }
}
