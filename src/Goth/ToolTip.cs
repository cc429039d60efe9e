/*
 * Plain data describing one tooltip: localisation keys, icon name, and optional auto-dismiss
 * timing and callback.
 */
using System;

namespace Goth
{
    public class ToolTip
    {
        public string body;
        public string title = string.Empty;
        public string bodyParm = string.Empty;
        public string iconName = "defaultToolTipIcon";
        public bool autoDismiss;
        public Action onToolTipDismissed;
        public float autoDismissDelay = 4.0f;
    }
}
