/*
 * Per-spawn-point data: an area collider, an index and a sub-index that start at invalid markers
 * (-1 and char.MaxValue), and the facing direction used on respawn, Right by default.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public class SpawnImportData : MonoBehaviour
    {
        #region Const

        public const int k_invalidIndex = -1;
        public const char k_invalidSubIndex = char.MaxValue;
        #endregion

        #region Variables
        public Collider2D m_area;

        public int m_index = k_invalidIndex;
        public char m_subIndex = k_invalidSubIndex;

        public Character.FacingDirections m_respawnDirection = Character.FacingDirections.Right;
        #endregion
    }
}
