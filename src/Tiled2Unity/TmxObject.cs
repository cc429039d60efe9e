using UnityEngine;

namespace Tiled2Unity
{
    /// <summary>
    /// Base component of the objects imported from a Tiled object layer: TileObject, PolygonObject,
    /// PolylineObject and RectangleObject.
    /// </summary>
    public class TmxObject : MonoBehaviour
    {
    }
}
