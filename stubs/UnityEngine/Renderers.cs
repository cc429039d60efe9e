// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer, MeshRenderer, TextMesh and MaterialPropertyBlock; they draw nothing and hold their state.

namespace UnityEngine
{
    /// <summary>Per-renderer material values; nothing is drawn, so nothing reads them.</summary>
    public sealed class MaterialPropertyBlock
    {
        public void SetColor(string name, Color value)
        {
        }
    }

    /// <summary>Base of the renderers: enabled, materials, sorting and bounds; nothing is drawn.</summary>
    public class Renderer : Component
    {
        private Material m_sharedMaterial;
        private bool m_materialIsInstance;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return m_sharedMaterial; }
        }

        /// <summary>This renderer's own material: the shared one is copied on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (m_sharedMaterial != null && !m_materialIsInstance)
                {
                    m_sharedMaterial = new Material(m_sharedMaterial);
                    m_materialIsInstance = true;
                }
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                m_materialIsInstance = value != null;
            }
        }

        /// <summary>Nothing is drawn: the values have no reader.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }

        /// <summary>The world-space box around what the renderer draws.</summary>
        public Bounds bounds
        {
            get { return TransformBounds(GetLocalBounds()); }
        }

        /// <summary>The box in the renderer's own space; empty at its origin by default.</summary>
        protected virtual Bounds GetLocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>The axis-aligned world box around the eight corners of a local box.</summary>
        protected Bounds TransformBounds(Bounds local)
        {
            Transform t = transform;
            Vector3 min = local.min;
            Vector3 max = local.max;
            Bounds result = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(t.TransformPoint(corner));
            }
            return result;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Sprite sprite { get; set; }

        /// <summary>The drawn size of sliced and tiled sprites (the sprites here are drawn simple, so it is only kept).</summary>
        public Vector2 size { get; set; }

        protected override Bounds GetLocalBounds()
        {
            if (sprite == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Bounds spriteBounds = sprite.bounds;
            if (flipX)
            {
                Vector3 center = spriteBounds.center;
                center.x = -center.x;
                spriteBounds.center = center;
            }
            return spriteBounds;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>3D text: it holds its text and look.</summary>
    public class TextMesh : Component
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}

namespace UnityEngine.Tilemaps
{
}
