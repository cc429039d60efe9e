using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Component and child look-ups on GameObjects and Components, callable as extension methods
    /// or statically. Children include inactive ones, as a prefab being set up often has them.
    /// </summary>
    public static class GameObjectExtension
    {
        #region Components
        /// <summary>
        /// The component of type T on this object itself. When it is missing, an error naming the
        /// object and the type is logged and null is returned.
        /// </summary>
        public static T GetComponentOrAssert<T>(this GameObject gameObject) where T : Component
        {
            if (gameObject == null)
            {
                Debug.LogErrorFormat("GetComponentOrAssert: no object to get a {0} from", typeof(T).Name);
                return null;
            }

            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                Debug.LogErrorFormat(gameObject, "GetComponentOrAssert: '{0}' has no {1} component", gameObject.name, typeof(T).Name);
                return null;
            }
            return component;
        }

        /// <summary>
        /// The component of type T on the component's own object; see the GameObject overload.
        /// </summary>
        public static T GetComponentOrAssert<T>(this Component component) where T : Component
        {
            if (component == null)
            {
                Debug.LogErrorFormat("GetComponentOrAssert: no object to get a {0} from", typeof(T).Name);
                return null;
            }
            return component.gameObject.GetComponentOrAssert<T>();
        }

        /// <summary>
        /// The first component of type T on this object or, failing that, on its descendants,
        /// depth first (inactive ones included). Null when there is none; nothing is logged.
        /// </summary>
        public static T FindComponent<T>(this GameObject gameObject) where T : Component
        {
            if (gameObject == null)
            {
                return null;
            }
            return gameObject.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// The first component of type T on the component's own object or its descendants; see
        /// the GameObject overload.
        /// </summary>
        public static T FindComponent<T>(this Component component) where T : Component
        {
            if (component == null)
            {
                return null;
            }
            return component.gameObject.FindComponent<T>();
        }

        /// <summary>
        /// The component of type T on this object itself, added first when it is missing.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
        #endregion

        #region Children
        /// <summary>
        /// The nearest descendant (children first, then grandchildren, and so on; inactive ones
        /// included; the object itself is not searched) whose name matches, or null when none
        /// does. By default a name that contains the one sought matches; pass
        /// StringComparator.Identical to require the exact name.
        /// </summary>
        public static GameObject FindChildByName(this GameObject gameObject, string name, StringComparator comparator = StringComparator.Contains)
        {
            if (gameObject == null || name == null)
            {
                return null;
            }

            Queue<Transform> pending = new Queue<Transform>();
            pending.Enqueue(gameObject.transform);
            while (pending.Count > 0)
            {
                Transform parent = pending.Dequeue();
                for (int i = 0; i < parent.childCount; ++i)
                {
                    Transform child = parent.GetChild(i);
                    if (IsMatch(child.name, name, comparator))
                    {
                        return child.gameObject;
                    }
                    pending.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the descendants of the component's own object; see the GameObject overload.
        /// </summary>
        public static GameObject FindChildByName(this Component component, string name, StringComparator comparator = StringComparator.Contains)
        {
            if (component == null)
            {
                return null;
            }
            return component.gameObject.FindChildByName(name, comparator);
        }

        /// <summary>
        /// The direct children's objects, in sibling order (grandchildren are not included).
        /// </summary>
        public static List<GameObject> GetChildrenObjects(this GameObject gameObject)
        {
            List<GameObject> children = new List<GameObject>();
            if (gameObject != null)
            {
                Transform parent = gameObject.transform;
                for (int i = 0; i < parent.childCount; ++i)
                {
                    children.Add(parent.GetChild(i).gameObject);
                }
            }
            return children;
        }

        /// <summary>
        /// Destroys every child. The children are detached at once, so the object has no
        /// children from this call on even though Destroy itself completes at the end of the
        /// frame; children added right after are the only ones it has.
        /// </summary>
        public static void ClearChildren(this GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            List<GameObject> children = gameObject.GetChildrenObjects();
            for (int i = 0; i < children.Count; ++i)
            {
                children[i].transform.SetParent(null, false);
                Object.Destroy(children[i]);
            }
        }
        #endregion

        #region Private functions
        private static bool IsMatch(string childName, string name, StringComparator comparator)
        {
            if (childName == null)
            {
                return false;
            }

            switch (comparator)
            {
                case StringComparator.Identical:
                    return string.Equals(childName, name, System.StringComparison.Ordinal);
                case StringComparator.Contains:
                default:
                    return childName.IndexOf(name, System.StringComparison.Ordinal) >= 0;
            }
        }
        #endregion
    }
}
