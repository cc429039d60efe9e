// Stand-in for the Unity engine (UnityEngine): asset types (TextAsset, Sprite, Texture2D, AudioClip, Font, Material, Shader, ScriptableObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>A text file from Resources: its text and raw bytes.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;
        private string m_text;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_text = text ?? string.Empty;
            m_bytes = Encoding.UTF8.GetBytes(m_text);
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes ?? new byte[0];
        }

        /// <summary>The file decoded as text (UTF-8 unless a byte-order mark says otherwise).</summary>
        public string text
        {
            get
            {
                if (m_text == null)
                {
                    using (var reader = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true))
                    {
                        m_text = reader.ReadToEnd();
                    }
                }
                return m_text;
            }
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>Pixel formats (recorded only).</summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    /// <summary>Base of textures: a size.</summary>
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }

    /// <summary>A texture whose pixels are kept in memory (nothing is drawn).</summary>
    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(0, width);
            m_height = Math.Max(0, height);
            format = textureFormat;
            m_pixels = new Color[m_width * m_height];
        }

        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
            {
                m_pixels[y * m_width + x] = color;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_pixels.Length == 0)
            {
                return Color.clear;
            }
            x = Math.Min(Math.Max(x, 0), m_width - 1);
            y = Math.Min(Math.Max(y, 0), m_height - 1);
            return m_pixels[y * m_width + x];
        }

        /// <summary>Uploads pixel changes to the GPU: nothing to do here.</summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.m_pixels = (Color[])m_pixels.Clone();
            return copy;
        }
    }

    /// <summary>A part of a texture shown in 2D.</summary>
    public sealed class Sprite : Object
    {
        private const float k_defaultPixelsPerUnit = 100f;

        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;
        private float m_pixelsPerUnit = k_defaultPixelsPerUnit;

        private Sprite()
        {
        }

        /// <summary>A sprite from <paramref name="rect"/> of the texture; pivot is a fraction of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, k_defaultPixelsPerUnit);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : k_defaultPixelsPerUnit;
            sprite.name = string.Empty;
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect rect
        {
            get { return m_rect; }
        }

        /// <summary>The pivot in pixels from the rect's lower-left corner.</summary>
        public Vector2 pivot
        {
            get { return m_pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_pixelsPerUnit; }
        }

        /// <summary>The sprite's extent in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                float width = m_rect.width / m_pixelsPerUnit;
                float height = m_rect.height / m_pixelsPerUnit;
                Vector3 center = new Vector3(width * 0.5f - m_pivot.x / m_pixelsPerUnit, height * 0.5f - m_pivot.y / m_pixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(width, height, 0f));
            }
        }
    }

    /// <summary>A sound; the stand-in's clips are blank (no samples).</summary>
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        internal static AudioClip CreateBlank(string name)
        {
            return new AudioClip { name = name };
        }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public int samples { get; private set; }

        public int frequency { get; private set; } = 44100;

        public int channels { get; private set; } = 1;
    }

    /// <summary>A font (a name only).</summary>
    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    /// <summary>A shader, known by name; property names map to stable integer ids.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>The shader of that name (the same object each time).</summary>
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                return 0;
            }
            lock (s_propertyIds)
            {
                int id;
                if (!s_propertyIds.TryGetValue(name, out id))
                {
                    id = 1000 + s_propertyIds.Count;
                    s_propertyIds[name] = id;
                }
                return id;
            }
        }
    }

    /// <summary>A material: a shader and a store of named properties (floats, colours, texture offsets).</summary>
    public class Material : Object
    {
        private const string k_colorProperty = "_Color";

        private Shader m_shader;
        private Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        private Dictionary<int, Vector2> m_textureOffsets = new Dictionary<int, Vector2>();

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>A copy of another material's shader and properties.</summary>
        public Material(Material source)
        {
            if (source != null)
            {
                m_shader = source.m_shader;
                name = source.name;
                CopyPropertiesFrom(source);
            }
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        /// <summary>The "_Color" property (white until set).</summary>
        public Color color
        {
            get { return GetColor(k_colorProperty); }
            set { SetColor(k_colorProperty, value); }
        }

        public bool HasProperty(string propertyName)
        {
            return HasProperty(Shader.PropertyToID(propertyName));
        }

        public bool HasProperty(int nameID)
        {
            return m_floats.ContainsKey(nameID) || m_colors.ContainsKey(nameID) || m_textureOffsets.ContainsKey(nameID);
        }

        public void SetFloat(string propertyName, float value)
        {
            SetFloat(Shader.PropertyToID(propertyName), value);
        }

        public void SetFloat(int nameID, float value)
        {
            m_floats[nameID] = value;
        }

        public float GetFloat(string propertyName)
        {
            return GetFloat(Shader.PropertyToID(propertyName));
        }

        public float GetFloat(int nameID)
        {
            float value;
            return m_floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        public void SetColor(string propertyName, Color value)
        {
            SetColor(Shader.PropertyToID(propertyName), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_colors[nameID] = value;
        }

        public Color GetColor(string propertyName)
        {
            return GetColor(Shader.PropertyToID(propertyName));
        }

        public Color GetColor(int nameID)
        {
            Color value;
            return m_colors.TryGetValue(nameID, out value) ? value : Color.white;
        }

        public void SetTextureOffset(string propertyName, Vector2 value)
        {
            m_textureOffsets[Shader.PropertyToID(propertyName)] = value;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 value;
            return m_textureOffsets.TryGetValue(Shader.PropertyToID(propertyName), out value) ? value : Vector2.zero;
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.CopyPropertiesFrom(this);
            return copy;
        }

        private void CopyPropertiesFrom(Material source)
        {
            m_floats = new Dictionary<int, float>(source.m_floats);
            m_colors = new Dictionary<int, Color>(source.m_colors);
            m_textureOffsets = new Dictionary<int, Vector2>(source.m_textureOffsets);
        }
    }

    /// <summary>A data object not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>Makes an instance; Awake and OnEnable are sent as the engine does.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            return CreateInstance(type, null);
        }

        /// <summary>As CreateInstance, with <paramref name="fill"/> setting the fields before Awake and OnEnable (a loaded asset).</summary>
        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> fill)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogErrorFormat("Instance of {0} couldn't be created because it is not a ScriptableObject or is abstract.", type);
                return null;
            }
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            Cloner.FillSerializedDefaults(instance);
            if (fill != null)
            {
                fill(instance);
            }
            Engine.InvokeMessage(instance, "Awake");
            Engine.InvokeMessage(instance, "OnEnable");
            return instance;
        }
    }
}
