/*
 * Gives each workspace its own log4net logger, named "SyncLog." plus the workspace name.
 */
using log4net;

namespace Utilities
{
    public static class SyncLog
    {
        public static ILog GetLogger(string pWorkspaceName)
        {
            return LogManager.GetLogger(typeof(SyncLog).Assembly, "SyncLog." + pWorkspaceName);
        }
    }
}
