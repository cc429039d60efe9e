// Stand-in for the Unity engine (UnityEngine): GameObject, its components, activation and lookup.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// An object in a scene: a name, a Transform and a list of components. New GameObjects
    /// belong to the active scene.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal const string k_defaultName = "New Game Object";
        internal const string k_untagged = "Untagged";

        [NonSerialized]
        internal readonly List<Component> m_components = new List<Component>();

        [NonSerialized]
        internal Transform m_transform;

        [NonSerialized]
        internal SceneData m_scene;

        [NonSerialized]
        internal bool m_destroying;

        internal bool m_activeSelf = true;
        private string m_tag = k_untagged;
        private int m_layer;

        public GameObject(string name)
        {
            base.SetObjectName(name ?? string.Empty);
            Engine.AttachComponent(this, new Transform());
            Engine.RegisterGameObject(this, null);
        }

        /// <summary>A GameObject without a Transform or registration, for Instantiate.</summary>
        internal GameObject(bool bare)
        {
        }

        #region Properties

        /// <summary>The object's Transform (a RectTransform once one is added).</summary>
        public Transform transform
        {
            get { return m_transform; }
        }

        /// <summary>This GameObject.</summary>
        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>The object's own active state.</summary>
        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        /// <summary>Active itself and all its parents active.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (m_isDestroyed || !m_activeSelf)
                {
                    return false;
                }
                Transform parent = m_transform != null ? m_transform.m_parent : null;
                return parent == null || parent.m_gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted as a tag here, and null or empty becomes "Untagged"; Unity
            // instead throws for a tag that is not defined in the project's tag list.
            set { m_tag = string.IsNullOrEmpty(value) ? k_untagged : value; }
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is stored as the layer in this stub, unlike Unity, which accepts only layers
            // 0 to 31 and reports an error for others.
            set { m_layer = value; }
        }

        public bool CompareTag(string tag)
        {
            return string.Equals(m_tag, tag, StringComparison.Ordinal);
        }

        #endregion

        #region Activation

        /// <summary>
        /// Activates or deactivates the object. Objects whose active-in-hierarchy state changes get
        /// Awake (first time) and OnEnable, or OnDisable; deactivation stops their coroutines.
        /// </summary>
        public void SetActive(bool value)
        {
            if (m_isDestroyed || m_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.HierarchyActivationChanged(this, !wasActive);
            }
        }

        #endregion

        #region Components

        /// <summary>Adds a component (and first any [RequireComponent] ones that are missing).</summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            Component found = FirstComponentOf(typeof(T));
            return found != null ? (T)(object)found : default(T);
        }

        public Component GetComponent(Type type)
        {
            return FirstComponentOf(type);
        }

        public T[] GetComponents<T>()
        {
            var results = new List<T>();
            foreach (Component component in m_components)
            {
                if (component is T && !component.m_isDestroyed)
                {
                    results.Add((T)(object)component);
                }
            }
            return results.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        /// <summary>Depth first, this object first; inactive objects only when includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component found = FindInChildren(typeof(T), includeInactive);
            return found != null ? (T)(object)found : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, found);
            var results = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                results[i] = (T)(object)found[i];
            }
            return results;
        }

        public T GetComponentInParent<T>()
        {
            Component found = FindInParent(typeof(T));
            return found != null ? (T)(object)found : default(T);
        }

        internal Component FirstComponentOf(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_isDestroyed)
                {
                    return component;
                }
            }
            return null;
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            Component found = FirstComponentOf(type);
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                found = child.m_gameObject.FindInChildren(type, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> results)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_isDestroyed)
                {
                    results.Add(component);
                }
            }
            foreach (Transform child in m_transform.m_children.ToArray())
            {
                child.m_gameObject.CollectInChildren(type, includeInactive, results);
            }
        }

        private Component FindInParent(Type type)
        {
            for (Transform current = m_transform; current != null; current = current.m_parent)
            {
                if (current.m_gameObject.activeInHierarchy)
                {
                    Component found = current.m_gameObject.FirstComponentOf(type);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Find

        /// <summary>
        /// The first active GameObject with this name; a name with '/' is a path from a root object.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.FindGameObject(name);
        }

        #endregion
    }
}
