// Stand-in for the Unity engine (UnityEngine): the copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject hierarchy with its components. Each component of the copy is made new
    /// (its constructor and field initialisers run) and then gets the original's field values:
    /// numbers, strings, structs and engine objects (a reference to an object inside the copied
    /// hierarchy points to its copy), arrays and lists (copied), and [Serializable] classes
    /// (copied deeply). Fields marked [NonSerialized], delegates (events) and other references
    /// (dictionaries, services...) keep the new instance's own values, as the engine does.
    /// The copy then gets Awake/OnEnable like a new object when it is active.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags k_fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const string k_cloneSuffix = "(Clone)";

        private static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The copy keeps the original's local pose under the parent, or takes its world
        /// pose as its own without one.</summary>
        internal static Object Instantiate(Object original, Transform parent)
        {
            if ((object)original == null || original.m_isDestroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if ((object)parent != null && parent.m_isDestroyed)
            {
                throw new MissingReferenceException("The parent Transform you want to instantiate under has been destroyed.");
            }

            GameObject sourceRoot = original as GameObject;
            if ((object)sourceRoot == null && original is Component)
            {
                sourceRoot = ((Component)original).m_gameObject;
            }
            if ((object)sourceRoot == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + k_cloneSuffix;
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(sourceRoot, map);
            root.name = sourceRoot.name + k_cloneSuffix;
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, typeof(Object), map);
                    FillSerializedDefaults(pair.Value);
                }
            }

            Transform sourceTransform = sourceRoot.m_transform;
            Transform transform = root.m_transform;
            SceneData scene = null;
            if (parent != null)
            {
                transform.m_parent = parent;
                parent.m_children.Add(transform);
                scene = parent.m_gameObject.m_scene;
            }
            else
            {
                transform.m_localPosition = sourceTransform.position;
                transform.m_localRotation = sourceTransform.rotation;
            }

            Engine.RegisterTree(root, scene);
            if (root.activeInHierarchy)
            {
                Engine.HierarchyActivationChanged(root, true);
            }

            if (original is GameObject)
            {
                return root;
            }
            object cloneOfOriginal;
            return map.TryGetValue(original, out cloneOfOriginal) ? (Object)cloneOfOriginal : root;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(true);
            copy.name = source.name;
            copy.m_activeSelf = source.m_activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;

            foreach (Component component in source.m_components)
            {
                if (component.m_isDestroyed)
                {
                    continue;
                }
                Component componentCopy;
                try
                {
                    componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                }
                catch (MissingMethodException)
                {
                    // No parameterless constructor: the copied fields are all it gets.
                    componentCopy = (Component)RuntimeHelpers.GetUninitializedObject(component.GetType());
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException ?? exception);
                    continue;
                }
                componentCopy.m_gameObject = copy;
                copy.m_components.Add(componentCopy);
                Transform transformCopy = componentCopy as Transform;
                if (transformCopy != null && component == source.m_transform)
                {
                    copy.m_transform = transformCopy;
                }
                map[component] = componentCopy;
            }

            foreach (Transform child in source.m_transform.m_children)
            {
                GameObject childCopy = CloneTree(child.m_gameObject, map);
                childCopy.m_transform.m_parent = copy.m_transform;
                copy.m_transform.m_children.Add(childCopy.m_transform);
            }
            return copy;
        }

        /// <summary>Copies the fields declared below <paramref name="stopAt"/> from source to target.</summary>
        private static void CopyFields(object source, object target, Type stopAt, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != stopAt && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in FieldsOf(type))
                {
                    object value = field.GetValue(source);
                    object copied;
                    if (TryCopyValue(field.FieldType, value, map, out copied))
                    {
                        field.SetValue(target, copied);
                    }
                }
            }
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] fields;
            if (!s_fieldCache.TryGetValue(type, out fields))
            {
                var list = new List<FieldInfo>();
                foreach (FieldInfo field in type.GetFields(k_fieldFlags))
                {
                    if (!field.IsLiteral && !field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        list.Add(field);
                    }
                }
                fields = list.ToArray();
                s_fieldCache[type] = fields;
            }
            return fields;
        }

        /// <summary>False when the field keeps the new instance's own value.</summary>
        private static bool TryCopyValue(Type declaredType, object value, Dictionary<object, object> map, out object copied)
        {
            copied = null;
            if (declaredType.IsValueType)
            {
                copied = value;
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(declaredType) || declaredType == typeof(object) || declaredType.IsInterface)
            {
                return false;
            }
            if (value == null)
            {
                return IsCopiedKind(declaredType);
            }
            if (!IsCopiedKind(value.GetType()))
            {
                return false;
            }
            copied = CopyValue(value, map);
            return true;
        }

        /// <summary>
        /// What the engine's serializer does for a new or copied object: a serialised field (public
        /// or [SerializeField], not [NonSerialized] or readonly) that is null gets an empty value
        /// when its type is a string (""), an array or List of serialisable elements (empty), or a
        /// [Serializable] class such as a UnityEvent (a new instance, itself filled the same way).
        /// </summary>
        internal static void FillSerializedDefaults(object target)
        {
            FillSerializedDefaults(target, 0);
        }

        private const int k_maxSerializationDepth = 7;

        private static void FillSerializedDefaults(object target, int depth)
        {
            if (target == null || depth > k_maxSerializationDepth)
            {
                return;
            }
            for (Type type = target.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in FieldsOf(type))
                {
                    if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(target);
                    if (value != null)
                    {
                        if (IsSerializableClass(fieldType) && IsSerializableClass(value.GetType()))
                        {
                            FillSerializedDefaults(value, depth + 1);
                        }
                        continue;
                    }
                    object filled = null;
                    if (fieldType == typeof(string))
                    {
                        filled = string.Empty;
                    }
                    else if (fieldType.IsArray && fieldType.GetArrayRank() == 1 && IsSerializableElement(fieldType.GetElementType()))
                    {
                        filled = Array.CreateInstance(fieldType.GetElementType(), 0);
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableElement(fieldType.GetGenericArguments()[0]))
                    {
                        filled = Activator.CreateInstance(fieldType);
                    }
                    else if (IsSerializableClass(fieldType) && !fieldType.IsAbstract && !fieldType.ContainsGenericParameters)
                    {
                        try
                        {
                            filled = Activator.CreateInstance(fieldType, true);
                        }
                        catch (MissingMethodException)
                        {
                            filled = null;
                        }
                        catch (TargetInvocationException exception)
                        {
                            Debug.LogException(exception.InnerException ?? exception);
                            filled = null;
                        }
                        FillSerializedDefaults(filled, depth + 1);
                    }
                    if (filled != null)
                    {
                        field.SetValue(target, filled);
                    }
                }
            }
        }

        private static bool IsSerializableElement(Type type)
        {
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsSerializableClass(type);
        }

        /// <summary>A class of the game's or the stand-ins' own marked [Serializable] (not an engine object or a runtime collection).</summary>
        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal))
                && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsCopiedKind(Type type)
        {
            if (type == typeof(string) || type.IsValueType || typeof(Object).IsAssignableFrom(type) || type.IsArray)
            {
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return true;
            }
            // The game's and the stand-ins' own [Serializable] classes; the runtime's collections
            // (Dictionary, HashSet...) carry the attribute too but the engine does not copy them.
            return IsSerializableClass(type);
        }

        /// <summary>The copy of one value: engine objects remapped, collections and serialisable classes copied.</summary>
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate)
            {
                return value;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }

            Type type = value.GetType();
            if (type.IsArray)
            {
                var array = (Array)value;
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    object item = array.GetValue(i);
                    arrayCopy.SetValue(item is Delegate ? null : CopyValue(item, map), i);
                }
                return arrayCopy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)value;
                var listCopy = (IList)Activator.CreateInstance(type, list.Count);
                map[value] = listCopy;
                foreach (object item in list)
                {
                    // Listeners added at run time are not part of the copy.
                    if (!(item is Delegate))
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                }
                return listCopy;
            }
            if (IsCopiedKind(type))
            {
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    instance = RuntimeHelpers.GetUninitializedObject(type);
                }
                map[value] = instance;
                CopyFields(value, instance, typeof(object), map);
                return instance;
            }
            return value;
        }
    }
}
