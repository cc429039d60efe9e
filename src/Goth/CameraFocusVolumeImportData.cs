/*
 * Import-time settings for a camera focus volume, adding the focus weight.
 */
namespace Goth
{
    public class CameraFocusVolumeImportData : TriggerVolumeImportData
    {
        public float m_weight = 1f;
    }
}
