// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the component that lets a character be stomped from above.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Marks a character that can be stomped from above. No physics runs here, so nothing
    /// stomps it.
    /// </summary>
    public class Stompable : MonoBehaviour
    {
    }
}
