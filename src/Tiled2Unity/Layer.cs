/*
 * The abstract base for the layer component types, holding a 2D offset.
 */
using UnityEngine;

namespace Tiled2Unity
{
    public abstract class Layer : MonoBehaviour
    {
        public Vector2 Offset;
    }
}
