/*
 * A pickup that can be collected only once. After effects and the pickup logic run, its collider
 * is disabled and a flag blocks any later PickItem call.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class ShrunkenHeadPickable : GothPickable
    {
        // Private data
        private Collider2D m_collider;
        private bool m_collected = false;

        // Private methods
        private void Awake()
        {
            // Cached in Awake so PickItem can disable the collider without a lookup.
            m_collider = gameObject.GetComponentOrAssert<Collider2D>();
        }

        // Public methods
        public override void PickItem(bool overrideCheck = false)
        {
            // m_collected is checked before overrideCheck, so even a forced pick cannot collect
            // the item twice.
            if (!m_collected && (overrideCheck || CheckIfPickable()))
            {
                Effects();
                Pick();
                m_collider.enabled = false;
                m_collected = true;
            }
        }
    }
}
