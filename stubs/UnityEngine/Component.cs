// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (messages and coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        [NonSerialized]
        internal GameObject m_gameObject;

        /// <summary>The GameObject this component is attached to.</summary>
        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        /// <summary>The Transform of this component's GameObject.</summary>
        public Transform transform
        {
            get { return m_gameObject != null ? m_gameObject.m_transform : null; }
        }

        internal override string GetObjectName()
        {
            return m_gameObject != null ? m_gameObject.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (m_gameObject != null)
            {
                m_gameObject.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        public bool CompareTag(string tag)
        {
            return m_gameObject != null && m_gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        private bool m_enabled = true;

        /// <summary>Enabling or disabling sends OnEnable / OnDisable when the object is active.</summary>
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                Engine.BehaviourEnabledChanged(this);
            }
        }

        /// <summary>Enabled and on an object active in the hierarchy.</summary>
        public bool isActiveAndEnabled
        {
            get { return m_enabled && !m_isDestroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
        }
    }

    /// <summary>
    /// Base class of scripts. The engine calls Awake, OnEnable, Start, FixedUpdate, Update,
    /// LateUpdate, OnDisable, OnDestroy, OnApplicationPause and OnApplicationQuit by name,
    /// whatever their access level.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool m_awoken;

        [NonSerialized]
        internal bool m_started;

        [NonSerialized]
        internal bool m_startQueued;

        [NonSerialized]
        internal bool m_onEnableSent;

        /// <summary>Starts a coroutine; it runs to its first yield now and then once per frame as it asks.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_isDestroyed)
            {
                return null;
            }
            if (m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the the game object '{0}' is inactive!", name);
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(this, routine);
            }
        }
    }
}
