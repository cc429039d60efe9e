// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the frames-per-second counter component.
using UnityEngine;

namespace MoreMountains.Tools
{
    /// <summary>
    /// The frame-rate counter the debug menu finds; nothing reads a rate here, so it counts nothing.
    /// </summary>
    public class FPSCounter : MonoBehaviour
    {
    }
}
