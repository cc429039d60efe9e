// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Image, Text, VertexHelper and GraphicRaycaster.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The vertices and triangles a graphic emits for its mesh. Nothing is drawn; the mesh is kept
    /// so its size can be read.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<Vector3> m_positions = new List<Vector3>();
        private readonly List<Color32> m_colors = new List<Color32>();
        private readonly List<Vector2> m_uvs = new List<Vector2>();
        private readonly List<int> m_indices = new List<int>();

        public int currentVertCount
        {
            get { return m_positions.Count; }
        }

        public int currentIndexCount
        {
            get { return m_indices.Count; }
        }

        public void Clear()
        {
            m_positions.Clear();
            m_colors.Clear();
            m_uvs.Clear();
            m_indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_positions.Add(position);
            m_colors.Add(color);
            m_uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_indices.Add(idx0);
            m_indices.Add(idx1);
            m_indices.Add(idx2);
        }
    }

    /// <summary>
    /// The base of everything the UI draws. Colour, material and the raycast-target switch are
    /// kept; changing them marks the graphic dirty, and dirty graphics rebuild their mesh through
    /// <see cref="OnPopulateMesh"/> when <see cref="Canvas.ForceUpdateCanvases"/> runs.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultGraphicMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private bool m_VertsDirty = true;
        private bool m_MaterialDirty = true;
        private int m_VertexCount;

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
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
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

        /// <summary>The vertex count of the mesh built at the last rebuild.</summary>
        public int vertexCount
        {
            get { return m_VertexCount; }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
        }

        /// <summary>Rebuilds the mesh if the vertices were marked dirty, and clears the marks.</summary>
        internal void Rebuild()
        {
            if (m_VertsDirty)
            {
                VertexHelper vertexHelper = new VertexHelper();
                OnPopulateMesh(vertexHelper);
                m_VertexCount = vertexHelper.currentVertCount;
                m_VertsDirty = false;
            }
            m_MaterialDirty = false;
        }

        /// <summary>Fills the mesh: by default one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            Rect r = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            Color32 colour = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), colour, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), colour, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), colour, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), colour, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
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
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }

    /// <summary>Shows a sprite (kept, not drawn).</summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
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
            set
            {
                if (m_Font == value)
                {
                    return;
                }
                m_Font = value;
                SetAllDirty();
            }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                SetVerticesDirty();
            }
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
                    sortingOrder = sortingOrder,
                    worldPosition = graphic.transform.position,
                    screenPosition = eventData.position
                });
            }
        }
    }
}
