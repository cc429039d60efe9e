/*
 * Forwards breadcrumb messages to the PSDK crash monitoring tool and skips them silently when PSDK
 * returns no such tool.
 */
using CoreFramework;
using TabTale.Plugins.PSDK;

namespace Goth
{
    public sealed class CrashReportService : Service
    {
        #region Public

        public CrashReportService()
        {

        }

        public void AddBreadCrumb(string msg)
        {
            var ttCrashReporter = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetCrashMonitoringToolService();
            if( ttCrashReporter != null )
            {
                ttCrashReporter.AddBreadCrumb(msg);
            }
        }
        #endregion Public
    }
} // Goth
