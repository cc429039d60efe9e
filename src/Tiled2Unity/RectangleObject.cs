/*
 * An empty TmxObject subclass that marks rectangle objects by type.
 */
using UnityEngine;

namespace Tiled2Unity
{
    public class RectangleObject : TmxObject
    {
    }
}
