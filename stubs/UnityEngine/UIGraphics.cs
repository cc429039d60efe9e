// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Image, Text, VertexHelper and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The mesh a graphic emits. Nothing is drawn, so nothing is kept.
    /// </summary>
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    /// <summary>
    /// The base of everything the UI draws. Colour, material and the raycast-target switch are
    /// kept. Nothing is drawn, so no mesh is built: the dirty marks and
    /// <see cref="OnPopulateMesh"/> are there for the graphics that override them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultGraphicMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>The material graphics use when none is set.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_defaultGraphicMaterial == null)
                {
                    s_defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                    s_defaultGraphicMaterial.name = "Default UI Material";
                }
                return s_defaultGraphicMaterial;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest canvas on this object or above it.</summary>
        public Canvas canvas
        {
            get { return Canvas.FindCanvas(transform); }
        }

        /// <summary>The draw order of the graphic within its root canvas (later draws on top),
        /// or -1 when it is not under a canvas.</summary>
        public int depth
        {
            get
            {
                Canvas own = canvas;
                if (own == null)
                {
                    return -1;
                }
                int order = 0;
                return FindDepth(own.rootCanvas.transform, ref order);
            }
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
        }

        /// <summary>Whether the graphic takes a raycast at the point: not when a canvas group on it
        /// or above it blocks raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return isActiveAndEnabled && CanvasGroup.AllGroupsAllow(transform, group => group.blocksRaycasts);
        }

        private int FindDepth(Transform node, ref int order)
        {
            foreach (Graphic graphic in node.GetComponents<Graphic>())
            {
                if (ReferenceEquals(graphic, this))
                {
                    return order;
                }
                order++;
            }
            for (int i = 0; i < node.childCount; i++)
            {
                int found = FindDepth(node.GetChild(i), ref order);
                if (found >= 0)
                {
                    return found;
                }
            }
            return -1;
        }
    }

    /// <summary>A graphic that masks may clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>Shows a sprite (kept, not drawn).</summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    /// <summary>The legacy UI text: its string and font are kept, not drawn.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private string m_Text = string.Empty;

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    /// <summary>
    /// Finds the graphics of its canvas under a screen point: active, enabled raycast targets whose
    /// rect holds the point (see <see cref="RectTransformUtility"/>) and which no canvas group
    /// blocks. Graphics of a nested canvas belong to that canvas's raycaster.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas canvas
        {
            get { return GetComponent<Canvas>(); }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas own = canvas;
                if (own == null || own.renderMode == RenderMode.ScreenSpaceOverlay || (own.renderMode == RenderMode.ScreenSpaceCamera && own.worldCamera == null))
                {
                    return null;
                }
                return own.worldCamera != null ? own.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas own = canvas;
            if (own == null)
            {
                return;
            }

            own.rootCanvas.UpdateScreenRect();
            Camera camera = eventCamera;
            List<Graphic> hits = new List<Graphic>();
            List<int> depths = new List<int>();
            foreach (Graphic graphic in own.GetComponentsInChildren<Graphic>())
            {
                if (graphic == null || !graphic.IsActive() || !graphic.raycastTarget || graphic.canvas != own)
                {
                    continue;
                }
                int depth = graphic.depth;
                if (depth < 0 || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, camera))
                {
                    continue;
                }
                if (!graphic.Raycast(eventData.position, camera))
                {
                    continue;
                }
                int at = 0;
                while (at < depths.Count && depths[at] >= depth)
                {
                    at++;
                }
                hits.Insert(at, graphic);
                depths.Insert(at, depth);
            }

            int sortingOrder = own.effectiveSortingOrder;
            for (int i = 0; i < hits.Count; i++)
            {
                Graphic graphic = hits[i];
                float distance = 0f;
                if (camera != null && own.rootCanvas.renderMode == RenderMode.WorldSpace)
                {
                    distance = Vector3.Dot(graphic.transform.position - camera.transform.position, camera.transform.rotation * Vector3.forward);
                    if (distance < 0f)
                    {
                        continue;
                    }
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    distance = distance,
                    index = resultAppendList.Count,
                    depth = depths[i],
                    sortingOrder = sortingOrder
                });
            }
        }
    }
}
