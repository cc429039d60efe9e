/*
 * Marks an object as a seeker target and exposes its inspector priority, limited to 0 through 5;
 * the seeker chooses lower values first.
 */
using UnityEngine;

namespace Goth
{
    public sealed class SeekerTargetView : MonoBehaviour
    {
        private const int k_maxPriority = 5;

        [SerializeField, Range(0, k_maxPriority)]
        private int m_priority;
        
        public int Priority { get { return m_priority; }}
    }
}
