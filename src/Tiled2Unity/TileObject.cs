/*
 * A tile object component storing the raw horizontal and vertical flip flags from the source map,
 * plus the tile's imported width and height after scaling.
 */
using UnityEngine;

namespace Tiled2Unity
{
    public class TileObject : TmxObject
    {
        #region TileObject Properties
        [Header("Tmx Tile Object Properties (Raw Data)")]
        public bool TmxFlippingHorizontal;
        public bool TmxFlippingVertical;

        [Header("Tile Object Properties")]
        [Tooltip("Imported Tile Width (after scaling and transforms applied)")]
        public float TileWidth;
        [Tooltip("Imported Tile Height (after scaling and transforms applied)")]
        public float TileHeight;
        #endregion
    }
}
