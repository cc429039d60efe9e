/*
 * Per-platform settings read by the factory, the views and ReactivePlatform.Initialise: reactive
 * type, trigger behaviour, initial "Off" state, width in segments, cap style, checkpoint handling
 * and fall duration.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace Goth
{
    public class ReactivePlatformImportData : MonoBehaviour
    {
        public ReactivePlatformType m_reactiveType = ReactivePlatformType.Falling;
        public ReactivePlatform.StateType m_stateType;
        public string m_state = string.Empty;
        public int m_size = 3;
        public PlatformView.Type m_viewType;
        public bool m_ignoreCheckpointAreas = false;
        public float m_dropDuration = 0.0f;
        
    }
}
