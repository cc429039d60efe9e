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

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>Pixel formats (not kept).</summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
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

    /// <summary>A texture of a size; nothing is drawn, so its pixels are not kept.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(0, width);
            m_height = Math.Max(0, height);
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        /// <summary>Uploads pixel changes to the GPU: nothing to do here.</summary>
        public void Apply()
        {
        }
    }

    /// <summary>A part of a texture shown in 2D.</summary>
    public sealed class Sprite : Object
    {
        private const float k_defaultPixelsPerUnit = 100f;

        private Rect m_rect;
        private Vector2 m_pivot;

        private Sprite()
        {
        }

        /// <summary>A sprite from <paramref name="rect"/> of the texture; pivot is a fraction of the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            var sprite = new Sprite();
            sprite.m_rect = rect;
            sprite.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.name = string.Empty;
            return sprite;
        }

        /// <summary>The sprite's extent in world units around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                float width = m_rect.width / k_defaultPixelsPerUnit;
                float height = m_rect.height / k_defaultPixelsPerUnit;
                Vector3 center = new Vector3(width * 0.5f - m_pivot.x / k_defaultPixelsPerUnit, height * 0.5f - m_pivot.y / k_defaultPixelsPerUnit, 0f);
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

        public int samples { get; }

        public int frequency { get; } = 44100;
    }

    /// <summary>A font (a name only).</summary>
    public class Font : Object
    {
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

        /// <summary>The "_Color" property (white until set).</summary>
        public Color color
        {
            get { return GetColor(k_colorProperty); }
            set { SetColor(k_colorProperty, value); }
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
            return Read(m_floats, nameID, 0f);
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
            return Read(m_colors, nameID, Color.white);
        }

        public void SetTextureOffset(string propertyName, Vector2 value)
        {
            m_textureOffsets[Shader.PropertyToID(propertyName)] = value;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return Read(m_textureOffsets, Shader.PropertyToID(propertyName), Vector2.zero);
        }

        /// <summary>The property's value, or the fallback when it was never set.</summary>
        private static T Read<T>(Dictionary<int, T> values, int nameID, T fallback)
        {
            T value;
            return values.TryGetValue(nameID, out value) ? value : fallback;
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
