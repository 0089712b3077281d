using log4net;

namespace Utilities
{
    /// <summary>
    /// The log4net logger of each workspace's sync log.
    /// </summary>
    public static class SyncLog
    {
        public static ILog GetLogger(string pWorkspaceName)
        {
            return LogManager.GetLogger(typeof(SyncLog).Assembly, "SyncLog." + pWorkspaceName);
        }
    }
}
