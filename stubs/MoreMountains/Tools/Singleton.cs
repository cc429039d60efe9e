// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the MonoBehaviour singleton base.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// A component with one shared instance. Instance is the component that woke last, else the
    /// first one found in the scene, else a new one on a new GameObject.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance compares equal to null, so it is replaced.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        GameObject obj = new GameObject(typeof(T).Name);
                        _instance = obj.AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Makes this component the instance.
        /// </summary>
        protected virtual void Awake()
        {
            _instance = this as T;
        }
    }
}
