/*
 * Import-time switch settings: the active timer, a one-off flag and a checkpoint-area flag.
 */
namespace Goth
{
    public sealed class SwitchImportData : TriggerVolumeImportData
    {
        public float m_timer = 0f;
        public bool m_oneOff = false;
        public bool m_ignoreCheckpointAreas = false;
    }
}
