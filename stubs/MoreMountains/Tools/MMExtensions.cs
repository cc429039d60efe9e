// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): extension methods on GameObject and LayerMask.
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The first component of type T on the object, or null.
        /// </summary>
        public static T GetComponentNoAlloc<T>(this GameObject gameObject) where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public static class LayermaskExtensions
    {
        /// <summary>
        /// True when the layer's bit is set in the mask.
        /// </summary>
        public static bool Contains(this LayerMask mask, int layer)
        {
            return ((mask.value & (1 << layer)) != 0);
        }
    }
}
