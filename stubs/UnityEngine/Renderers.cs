// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer, MeshRenderer, TextMesh and MaterialPropertyBlock; they draw nothing and hold their state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    /// <summary>Per-renderer material values kept by name.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void SetColor(string name, Color value)
        {
            m_values[name] = value;
        }

        public Color GetColor(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
        }

        public void Clear()
        {
            m_values.Clear();
        }

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.m_values.Clear();
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                other.m_values[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>Base of the renderers: enabled, materials, sorting and bounds; nothing is drawn.</summary>
    public class Renderer : Component
    {
        private Material m_sharedMaterial;
        private bool m_materialIsInstance;
        private readonly MaterialPropertyBlock m_propertyBlock = new MaterialPropertyBlock();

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
            set
            {
                m_sharedMaterial = value;
                m_materialIsInstance = false;
            }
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

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_propertyBlock.Clear();
            }
            else
            {
                properties.CopyTo(m_propertyBlock);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            m_propertyBlock.CopyTo(dest);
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
        private Sprite m_sprite;
        private Vector2 m_size;
        private bool m_sizeSet;

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        /// <summary>The drawn size in local units for sliced and tiled sprites; by default the sprite's size.</summary>
        public Vector2 size
        {
            get
            {
                if (m_sizeSet)
                {
                    return m_size;
                }
                return m_sprite != null ? (Vector2)m_sprite.bounds.size : Vector2.zero;
            }
            set
            {
                m_size = value;
                m_sizeSet = true;
            }
        }

        protected override Bounds GetLocalBounds()
        {
            if (m_sprite == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Bounds spriteBounds = m_sprite.bounds;
            if (drawMode != SpriteDrawMode.Simple && m_sizeSet)
            {
                Vector3 spriteSize = spriteBounds.size;
                // The sprite's pivot keeps its place in the resized rectangle.
                float pivotX = spriteSize.x != 0f ? (0f - spriteBounds.min.x) / spriteSize.x : 0.5f;
                float pivotY = spriteSize.y != 0f ? (0f - spriteBounds.min.y) / spriteSize.y : 0.5f;
                Vector3 min = new Vector3(-pivotX * m_size.x, -pivotY * m_size.y, 0f);
                Bounds sized = new Bounds(Vector3.zero, Vector3.zero);
                sized.SetMinMax(min, min + new Vector3(m_size.x, m_size.y, 0f));
                spriteBounds = sized;
            }
            Vector3 center = spriteBounds.center;
            if (flipX)
            {
                center.x = -center.x;
            }
            if (flipY)
            {
                center.y = -center.y;
            }
            spriteBounds.center = center;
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
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 4
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }
}

namespace UnityEngine.Tilemaps
{
}
