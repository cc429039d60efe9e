/*
 * Adds moving-platform settings to the shared reactive-platform data. For the Moving type, the
 * factory casts the import component to this class and passes it to GothMovingPlatform.Initialise.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public sealed class MovingPlatformImportData : ReactivePlatformImportData
    {
        public float m_delay = 0.2f;
        public float m_moveSpeed = 1.0f;
        public List<string> m_waypointNames = new List<string>();
        public List<MoreMountains.Tools.PathMovementElement> m_pathPoints = new List<MoreMountains.Tools.PathMovementElement>();
        public bool m_playerActivated = false;
        public bool m_delayOnWaypoints = false;
        public bool m_resetOnRespawn = false;
        public MoreMountains.Tools.PathMovement.CycleOptions m_cycleOption;
    }
}
