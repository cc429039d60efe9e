// Stand-in for the Unity engine (UnityEngine): Resources, loading the project's text assets, prefabs, ScriptableObject assets and blank art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets by path (no extension, '/' separated, case-insensitive) from the Resources
    /// folder next to the program (AppContext.BaseDirectory/Resources):
    /// <list type="bullet">
    /// <item>text files (.json .txt .csv .bytes .xml ...) come back as TextAssets;</item>
    /// <item>art (Sprite, Texture2D, Texture, AudioClip, Font, Material, TMPro.TMP_FontAsset) comes back as a blank
    /// placeholder named after the path's last part, since the project holds no art;</item>
    /// <item>a prefab file (<c>&lt;path&gt;.prefab</c>) comes back as its GameObject (or, asked for a
    /// component type, that component of its root), outside every scene: Object.Instantiate copies it;</item>
    /// <item>a ScriptableObject asset (<c>&lt;path&gt;.asset</c>, or a .json file whose "$type" names a
    /// ScriptableObject type, when asked for that type or untyped) comes back as that object;</item>
    /// <item>anything else has no file here and comes back null.</item>
    /// </list>
    /// The file formats are described on AssetFiles. A path loads to the same object each time until Engine.Reset().
    /// </summary>
    public static class Resources
    {
        private const string k_folderName = "Resources";
        private static readonly string[] k_textExtensions = { ".json", ".txt", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".yml", ".fnt" };

        private const string k_prefabExtension = ".prefab";
        private const string k_assetExtension = ".asset";

        private static Dictionary<string, string> s_textFiles;
        private static Dictionary<string, string> s_assetFiles;
        private static Dictionary<string, Type> s_scriptableObjectTypes = new Dictionary<string, Type>();
        private static Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        /// <summary>The folder assets are read from.</summary>
        internal static string RootFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, k_folderName); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            string key = Normalise(path);
            Object asset = LoadAssetFile(key, systemTypeInstance);
            if (asset != null)
            {
                return asset;
            }
            string file;
            bool isText = systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && TextFiles.TryGetValue(key, out file);
            // A text file is one asset whatever type it is asked as; each art type has its own placeholder.
            string cacheKey = (isText ? "text" : systemTypeInstance.FullName) + "|" + key;
            Object cached;
            if (s_cache.TryGetValue(cacheKey, out cached) && cached != null)
            {
                return cached;
            }

            Object result = isText ? ReadTextAsset(TextFiles[key]) : Placeholder(systemTypeInstance, path);
            if (result != null)
            {
                s_cache[cacheKey] = result;
            }
            return result;
        }

        /// <summary>
        /// The text assets in the folder (and its subfolders) or the file at the path; for art, the
        /// one placeholder Load gives.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var results = new List<T>();
            if (path == null)
            {
                return results.ToArray();
            }
            string key = Normalise(path);
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                // A path naming a folder gives the files in it (and below), not a sibling file of
                // the same name; otherwise the one file at the path.
                var keys = new List<string>();
                string folder = key.Length == 0 ? string.Empty : key + "/";
                foreach (string candidate in TextFiles.Keys)
                {
                    if (candidate.StartsWith(folder, StringComparison.Ordinal))
                    {
                        keys.Add(candidate);
                    }
                }
                if (keys.Count == 0 && TextFiles.ContainsKey(key))
                {
                    keys.Add(key);
                }
                keys.Sort(StringComparer.Ordinal);
                foreach (string each in keys)
                {
                    T asset = Load(each, typeof(T)) as T;
                    if (asset != null)
                    {
                        results.Add(asset);
                    }
                }
            }
            else
            {
                T asset = Load(path, typeof(T)) as T;
                if (asset != null)
                {
                    results.Add(asset);
                }
            }
            return results.ToArray();
        }

        /// <summary>Loads now; the request is done at the end of the next frame Engine.RunFrame runs.</summary>
        public static ResourceRequest LoadAsync(string path)
        {
            Load(path, typeof(Object));
            var request = new ResourceRequest();
            Engine.TrackAsyncOperation(request);
            return request;
        }

        /// <summary>Forgets the loaded asset, so the next Load of its path makes a new object.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if ((object)assetToUnload == null)
            {
                return;
            }
            var keys = new List<string>();
            foreach (KeyValuePair<string, Object> pair in s_cache)
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    keys.Add(pair.Key);
                }
            }
            foreach (string key in keys)
            {
                s_cache.Remove(key);
            }
        }

        internal static void ClearCache()
        {
            s_cache = new Dictionary<string, Object>();
            s_textFiles = null;
            s_assetFiles = null;
            s_scriptableObjectTypes = new Dictionary<string, Type>();
        }

        /// <summary>The prefab or ScriptableObject asset at the path when it is of the type asked, else null.</summary>
        private static Object LoadAssetFile(string key, Type type)
        {
            string file;
            if (type == typeof(TextAsset))
            {
                return null;
            }
            string cacheKey = "asset|" + key;
            if (AssetFileIndex.TryGetValue(key, out file) && file.EndsWith(k_prefabExtension, StringComparison.OrdinalIgnoreCase))
            {
                bool isComponent = typeof(Component).IsAssignableFrom(type);
                if (!isComponent && !type.IsAssignableFrom(typeof(GameObject)))
                {
                    return null;
                }
                Object cached;
                GameObject prefab;
                if (s_cache.TryGetValue(cacheKey, out cached) && cached != null)
                {
                    prefab = (GameObject)cached;
                }
                else
                {
                    prefab = AssetFiles.ReadPrefab(file, root => s_cache[cacheKey] = root);
                }
                if (prefab == null)
                {
                    return null;
                }
                return isComponent ? prefab.GetComponent(type) : prefab;
            }

            // A .asset file, or a JSON text naming a ScriptableObject type.
            if (!AssetFileIndex.TryGetValue(key, out file) && !TextFiles.TryGetValue(key, out file))
            {
                return null;
            }
            Type assetType;
            if (!s_scriptableObjectTypes.TryGetValue(file, out assetType))
            {
                assetType = AssetFiles.ScriptableObjectTypeOf(file);
                s_scriptableObjectTypes[file] = assetType;
            }
            if (assetType == null || !type.IsAssignableFrom(assetType))
            {
                return null;
            }
            Object loaded;
            if (!s_cache.TryGetValue(cacheKey, out loaded) || loaded == null)
            {
                loaded = AssetFiles.ReadScriptableObject(file);
                if (loaded != null)
                {
                    s_cache[cacheKey] = loaded;
                }
            }
            return loaded;
        }

        private static Dictionary<string, string> AssetFileIndex
        {
            get
            {
                if (s_assetFiles == null)
                {
                    s_assetFiles = IndexFiles(new[] { k_prefabExtension, k_assetExtension });
                }
                return s_assetFiles;
            }
        }

        private static Dictionary<string, string> TextFiles
        {
            get
            {
                if (s_textFiles == null)
                {
                    s_textFiles = IndexFiles(k_textExtensions);
                }
                return s_textFiles;
            }
        }

        /// <summary>Path (lower case, no extension) to file, the extensions' order deciding between files of one name.</summary>
        private static Dictionary<string, string> IndexFiles(string[] extensions)
        {
            var files = new Dictionary<string, string>();
            string root = RootFolder;
            if (!Directory.Exists(root))
            {
                return files;
            }
            var found = new List<string>(Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories));
            found.Sort(StringComparer.Ordinal);
            foreach (string extension in extensions)
            {
                foreach (string file in found)
                {
                    if (!string.Equals(Path.GetExtension(file), extension, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string relative = Path.GetRelativePath(root, file);
                    string key = Normalise(relative.Substring(0, relative.Length - Path.GetExtension(relative).Length));
                    if (!files.ContainsKey(key))
                    {
                        files.Add(key, file);
                    }
                }
            }
            return files;
        }

        private static string Normalise(string path)
        {
            return path.Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        private static TextAsset ReadTextAsset(string file)
        {
            try
            {
                return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            catch (IOException exception)
            {
                Debug.LogException(exception);
                return null;
            }
        }

        /// <summary>A blank stand-in for art the project does not hold; null for other types.</summary>
        private static Object Placeholder(Type type, string path)
        {
            string name = path.Replace('\\', '/').Trim('/');
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }

            Object result = null;
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                result = new Texture2D(1, 1);
            }
            else if (type == typeof(Sprite))
            {
                var texture = new Texture2D(1, 1);
                texture.name = name;
                result = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(AudioClip))
            {
                result = AudioClip.CreateBlank(name);
            }
            else if (type == typeof(Font))
            {
                result = new Font(name);
            }
            else if (type == typeof(Material))
            {
                result = new Material(Shader.Find("Standard"));
            }
            else if (type.FullName == "TMPro.TMP_FontAsset")
            {
                // TextMeshPro's font asset is art too (a ScriptableObject).
                result = ScriptableObject.CreateInstance(type);
            }
            if (result != null)
            {
                result.name = name;
            }
            return result;
        }
    }
}
