// Stand-in for the Unity engine (UnityEngine): asset files in Resources (prefabs and ScriptableObject assets) as plain JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Reads the two kinds of asset file Resources.Load gives that are not text or art.
    /// <para>A prefab, <c>&lt;path&gt;.prefab</c>: one JSON object per GameObject,
    /// <c>{ "name": "Root", "active": true, "tag": "Untagged", "layer": 5,
    /// "components": [ { "$type": "UnityEngine.RectTransform", "sizeDelta": { "x": 10, "y": 10 } },
    /// { "$type": "Goth.SomeView", "m_label": { "$ref": "Panel/Label" } } ],
    /// "children": [ { "name": "Panel", ... } ] }</c>.
    /// Only "name" is needed (the root's defaults to the file's name; "active" to true). Every
    /// GameObject has a Transform, a RectTransform when one is listed or a component requires it.
    /// A component names its type in full ("$type") and sets its serialised fields (or, for the
    /// engine's own components, settable properties) by name.</para>
    /// <para>A ScriptableObject, <c>&lt;path&gt;.asset</c> or a <c>&lt;path&gt;.json</c> whose
    /// "$type" names a ScriptableObject type: <c>{ "$type": "CoreFramework.ProjectSettings",
    /// "m_language": "English" }</c>.</para>
    /// <para>Values: numbers, strings, booleans, enums by name (or number), structs and
    /// [Serializable] classes as objects of their fields (<c>{ "x": 1, "y": 2 }</c>, a Color's
    /// r g b a), arrays and lists as arrays, null. An engine object is
    /// <c>{ "$ref": "Child/Path" }</c> (a GameObject of the same prefab, "" for the root, or its
    /// component of the field's type, or of <c>"$component": "Full.Type"</c>) or
    /// <c>{ "$asset": "Resources/Path" }</c> (another asset, loaded as the field's type; a
    /// component type takes that component of the prefab's root).</para>
    /// A prefab's GameObjects belong to no scene: nothing finds them and they get no messages;
    /// Object.Instantiate copies them into the world.
    /// </summary>
    internal static class AssetFiles
    {
        private const string k_typeKey = "$type";
        private const string k_refKey = "$ref";
        private const string k_componentKey = "$component";
        private const string k_assetKey = "$asset";
        private const BindingFlags k_memberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>What a reference inside one file is resolved against.</summary>
        private sealed class Context
        {
            internal string m_file;
            internal GameObject m_root;
        }

        #region Prefabs

        /// <summary>
        /// Builds the prefab's hierarchy from the file. <paramref name="register"/> gets the root
        /// before fields are filled, so prefabs referring to each other resolve.
        /// </summary>
        internal static GameObject ReadPrefab(string file, Action<GameObject> register)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Prefab '{0}' could not be read: {1}", file, exception.Message);
                return null;
            }
            using (document)
            {
                var context = new Context { m_file = file };
                var pending = new List<KeyValuePair<Component, JsonElement>>();
                GameObject root = BuildObject(document.RootElement, Path.GetFileNameWithoutExtension(file), context, pending);
                if (root == null)
                {
                    return null;
                }
                context.m_root = root;
                register(root);
                foreach (KeyValuePair<Component, JsonElement> entry in pending)
                {
                    FillMembers(entry.Key, entry.Value, context);
                }
                return root;
            }
        }

        private static GameObject BuildObject(JsonElement node, string defaultName, Context context, List<KeyValuePair<Component, JsonElement>> pending)
        {
            if (node.ValueKind != JsonValueKind.Object)
            {
                Debug.LogErrorFormat("Prefab '{0}': a GameObject must be a JSON object.", context.m_file);
                return null;
            }
            var gameObject = new GameObject(true);
            gameObject.name = StringOf(node, "name") ?? defaultName;
            JsonElement value;
            if (node.TryGetProperty("active", out value))
            {
                gameObject.m_activeSelf = value.ValueKind != JsonValueKind.False;
            }
            gameObject.tag = StringOf(node, "tag");
            if (node.TryGetProperty("layer", out value) && value.ValueKind == JsonValueKind.Number)
            {
                gameObject.layer = value.GetInt32();
            }

            var types = new List<Type>();
            var fields = new List<JsonElement>();
            if (node.TryGetProperty("components", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement entry in value.EnumerateArray())
                {
                    Type type = entry.ValueKind == JsonValueKind.Object ? FindType(StringOf(entry, k_typeKey)) : null;
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        Debug.LogErrorFormat("Prefab '{0}', '{1}': no component type '{2}'.", context.m_file, gameObject.name, entry.ValueKind == JsonValueKind.Object ? StringOf(entry, k_typeKey) : entry.ToString());
                        continue;
                    }
                    types.Add(type);
                    fields.Add(entry);
                }
            }

            // The Transform first: a RectTransform when listed or required.
            Type transformType = typeof(Transform);
            foreach (Type type in types)
            {
                if (typeof(RectTransform).IsAssignableFrom(type) || Requires(type, typeof(RectTransform)))
                {
                    transformType = typeof(RectTransform);
                }
            }
            var transform = (Transform)NewComponent(transformType, gameObject);
            gameObject.m_transform = transform;
            for (int i = 0; i < types.Count; i++)
            {
                Component component = typeof(Transform).IsAssignableFrom(types[i]) ? transform : AddTemplateComponent(gameObject, types[i]);
                if (component != null)
                {
                    pending.Add(new KeyValuePair<Component, JsonElement>(component, fields[i]));
                }
            }

            if (node.TryGetProperty("children", out value) && value.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement childNode in value.EnumerateArray())
                {
                    GameObject child = BuildObject(childNode, GameObject.k_defaultName, context, pending);
                    if (child != null)
                    {
                        child.m_transform.m_parent = transform;
                        transform.m_children.Add(child.m_transform);
                    }
                }
            }
            return gameObject;
        }

        /// <summary>Adds the component (after any [RequireComponent] ones missing) without registering it anywhere.</summary>
        private static Component AddTemplateComponent(GameObject gameObject, Type type)
        {
            foreach (RequireComponent requirement in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type of each RequireComponent attribute is consulted here. Unity
                // adds every type the attribute names, up to three.
                Type required = requirement.m_Type0;
                if (required != null && !required.IsAbstract && !typeof(Transform).IsAssignableFrom(required) && gameObject.FirstComponentOf(required) == null)
                {
                    AddTemplateComponent(gameObject, required);
                }
            }
            return NewComponent(type, gameObject);
        }

        private static Component NewComponent(Type type, GameObject gameObject)
        {
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
                return null;
            }
            Cloner.FillSerializedDefaults(component);
            component.m_gameObject = gameObject;
            gameObject.m_components.Add(component);
            return component;
        }

        private static bool Requires(Type type, Type required)
        {
            foreach (RequireComponent requirement in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (requirement.m_Type0 == required)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region ScriptableObjects

        /// <summary>The ScriptableObject type a JSON text names with "$type", or null.</summary>
        internal static Type ScriptableObjectTypeOf(string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                using (JsonDocument document = JsonDocument.Parse(stream, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return null;
                    }
                    Type type = FindType(StringOf(document.RootElement, k_typeKey));
                    return type != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract ? type : null;
                }
            }
            catch (Exception)
            {
                // Not JSON (a CSV, a text...): not an asset.
                return null;
            }
        }

        /// <summary>Makes the ScriptableObject the file describes; fields are set before Awake and OnEnable.</summary>
        internal static ScriptableObject ReadScriptableObject(string file)
        {
            Type type = ScriptableObjectTypeOf(file);
            if (type == null)
            {
                Debug.LogErrorFormat("Asset '{0}' does not name a ScriptableObject type in \"$type\".", file);
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = document.RootElement.Clone();
                var context = new Context { m_file = file };
                ScriptableObject asset = ScriptableObject.CreateInstance(type, instance => FillMembers(instance, root, context));
                if (asset != null)
                {
                    asset.name = Path.GetFileNameWithoutExtension(file);
                }
                return asset;
            }
        }

        #endregion

        #region Values

        /// <summary>Sets each named field (or settable property) of the target from the JSON object.</summary>
        private static void FillMembers(object target, JsonElement node, Context context)
        {
            Type targetType = target.GetType();
            foreach (JsonProperty property in node.EnumerateObject())
            {
                if (property.Name == k_typeKey)
                {
                    continue;
                }
                // Any instance field of the type or its bases is set unless it is const or
                // readonly, including private fields without [SerializeField] and [NonSerialized]
                // ones. Unity's serializer only restores public or [SerializeField] fields of
                // types it can serialise.
                FieldInfo field = FindField(targetType, property.Name);
                if (field != null)
                {
                    object value;
                    if (TryConvert(property.Value, field.FieldType, context, out value))
                    {
                        field.SetValue(target, value);
                    }
                    continue;
                }
                // Public settable properties are tried next on every target, not only on the
                // engine's components. Unity's serializer does not assign properties of scripts,
                // so here a JSON key can run a setter's code.
                PropertyInfo setter = targetType.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (setter != null && setter.CanWrite && setter.GetIndexParameters().Length == 0)
                {
                    object value;
                    if (TryConvert(property.Value, setter.PropertyType, context, out value))
                    {
                        setter.SetValue(target, value);
                    }
                    continue;
                }
                Debug.LogErrorFormat("Asset '{0}': {1} has no field or property '{2}'.", context.m_file, targetType.FullName, property.Name);
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                FieldInfo field = current.GetField(name, k_memberFlags);
                if (field != null && !field.IsLiteral && !field.IsInitOnly)
                {
                    return field;
                }
            }
            return null;
        }

        private static bool TryConvert(JsonElement node, Type type, Context context, out object value)
        {
            value = null;
            if (node.ValueKind == JsonValueKind.Null)
            {
                if (type.IsValueType)
                {
                    value = Activator.CreateInstance(type);
                }
                return true;
            }
            try
            {
                if (typeof(Object).IsAssignableFrom(type))
                {
                    value = ObjectReference(node, type, context);
                    return value != null;
                }
                if (type == typeof(string))
                {
                    value = node.ValueKind == JsonValueKind.String ? node.GetString() : node.GetRawText();
                    return true;
                }
                if (type == typeof(bool))
                {
                    value = node.GetBoolean();
                    return true;
                }
                if (type.IsEnum)
                {
                    value = node.ValueKind == JsonValueKind.String ? Enum.Parse(type, node.GetString()) : Enum.ToObject(type, node.GetInt64());
                    return true;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    bool whole = type != typeof(float) && type != typeof(double) && type != typeof(decimal);
                    value = Convert.ChangeType(whole ? (object)node.GetInt64() : node.GetDouble(), type, CultureInfo.InvariantCulture);
                    return true;
                }
                if (type.IsArray && node.ValueKind == JsonValueKind.Array)
                {
                    Type elementType = type.GetElementType();
                    Array array = Array.CreateInstance(elementType, node.GetArrayLength());
                    int index = 0;
                    foreach (JsonElement item in node.EnumerateArray())
                    {
                        object element;
                        if (TryConvert(item, elementType, context, out element))
                        {
                            array.SetValue(element, index);
                        }
                        index++;
                    }
                    value = array;
                    return true;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && node.ValueKind == JsonValueKind.Array)
                {
                    Type elementType = type.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (JsonElement item in node.EnumerateArray())
                    {
                        object element;
                        list.Add(TryConvert(item, elementType, context, out element) ? element : null);
                    }
                    value = list;
                    return true;
                }
                if (node.ValueKind == JsonValueKind.Object && (type.IsValueType || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract)))
                {
                    object instance = Activator.CreateInstance(type, true);
                    if (!type.IsValueType)
                    {
                        Cloner.FillSerializedDefaults(instance);
                    }
                    FillMembers(instance, node, context);
                    value = instance;
                    return true;
                }
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is FormatException || exception is ArgumentException || exception is OverflowException || exception is InvalidCastException)
            {
                Debug.LogErrorFormat("Asset '{0}': {1} is not a {2} ({3}).", context.m_file, node.GetRawText(), type.Name, exception.Message);
                return false;
            }
            Debug.LogErrorFormat("Asset '{0}': {1} cannot be read as a {2}.", context.m_file, node.GetRawText(), type.FullName);
            return false;
        }

        /// <summary>An object of this prefab ({"$ref"}) or another asset ({"$asset"}).</summary>
        private static Object ObjectReference(JsonElement node, Type type, Context context)
        {
            string path;
            if (node.ValueKind == JsonValueKind.Object && (path = StringOf(node, k_assetKey)) != null)
            {
                bool isComponent = typeof(Component).IsAssignableFrom(type);
                Object asset = Resources.Load(path, isComponent ? typeof(GameObject) : type);
                if (isComponent && asset is GameObject)
                {
                    asset = ((GameObject)asset).GetComponent(type);
                }
                if (asset == null)
                {
                    Debug.LogErrorFormat("Asset '{0}': no {1} at Resources path '{2}'.", context.m_file, type.Name, path);
                }
                return asset;
            }
            if (node.ValueKind == JsonValueKind.Object && (path = StringOf(node, k_refKey)) != null && context.m_root != null)
            {
                Transform found = path.Trim('/').Length == 0 ? context.m_root.m_transform : context.m_root.m_transform.Find(path.Trim('/'));
                string componentName = StringOf(node, k_componentKey);
                Type componentType = componentName != null ? FindType(componentName) : type;
                Object result = null;
                if (found != null)
                {
                    if (componentType == typeof(GameObject))
                    {
                        result = found.m_gameObject;
                    }
                    else if (componentType != null)
                    {
                        result = found.m_gameObject.FirstComponentOf(componentType);
                    }
                }
                if (result == null || !type.IsInstanceOfType(result))
                {
                    Debug.LogErrorFormat("Asset '{0}': no {1} at '{2}' in the prefab.", context.m_file, componentName ?? type.Name, path);
                    return null;
                }
                return result;
            }
            Debug.LogErrorFormat("Asset '{0}': {1} is not a {{\"$ref\"}} or {{\"$asset\"}} for a {2}.", context.m_file, node.GetRawText(), type.Name);
            return null;
        }

        private static string StringOf(JsonElement node, string key)
        {
            JsonElement value;
            return node.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        /// <summary>A type by full name ('+' for nested types), in the loaded assemblies.</summary>
        private static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return null;
            }
            // Unity links a component to its script through the script asset. Here the full type
            // name is looked up: first in the stub's own assembly, then in each loaded assembly in
            // the order the domain lists them, and the first match wins.
            Type type = typeof(AssetFiles).Assembly.GetType(fullName);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        #endregion
    }
}
