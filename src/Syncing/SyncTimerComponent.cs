/*
 * Keeps the sync and full-sync stamps in memory and writes every assignment through to the
 * Settings table of the archive database named by SqliteInfo. Each access opens its own unit of
 * work from the container and disposes it afterwards, so nothing stays open between calls. The
 * in-memory stamps start at zero in each new instance; LastSyncDstampFromDatabase reads the saved
 * sync stamp instead.
 */
using DB.Context;
using log4net;
using SyncLib.Database;
using SyncLib.Ioc;
using Unity;
using Unity.Resolution;

namespace SyncLib.Syncing
{
    public interface ISyncTimerComponent
    {
        long SyncDstamp { get; set; }
        long FullsyncDstamp { get; set; }
        long LastSyncDstampFromDatabase { get; }
    }

    public class SyncTimerComponent : ISyncTimerComponent
    {
        private readonly ILog _log;
        private readonly SqliteInfo _info;
        private long _syncDstamp;
        private long _fullsyncDstamp;

        public SyncTimerComponent(ILog pLog, SqliteInfo pInfo)
        {
            _log = pLog;
            _info = pInfo;
        }

        public long SyncDstamp
        {
            get { return _syncDstamp; }
            // The field changes only after Store has saved and logged, so if saving throws, the
            // old value stays.
            set { _syncDstamp = Store(nameof(SyncDstamp), value); }
        }

        public long FullsyncDstamp
        {
            get { return _fullsyncDstamp; }
            set { _fullsyncDstamp = Store(nameof(FullsyncDstamp), value); }
        }

        /// <summary>
        /// A missing setting reads as null, and null or non-numeric text gives 0.
        /// </summary>
        public long LastSyncDstampFromDatabase => Use(db => long.TryParse(db.Settings.GetValue(nameof(SyncDstamp)), out var stamp) ? stamp : 0);

        private long Store(string pName, long pStamp)
        {
            Use(db =>
            {
                db.Settings.SetValue(pName, pStamp.ToString());
                db.Save();
                // The value only satisfies Use's generic signature.
                return 0;
            });
            _log.Info(pName + " = " + pStamp);
            return pStamp;
        }

        private T Use<T>(System.Func<IArchiveUnitOfWork, T> pWork)
        {
            // Resolves the unit of work registered as "base", with its SqliteInfo overridden by
            // this component's, so each call opens this replica's own database.
            using (var db = SyncClientContainer.Get().Resolve<IArchiveUnitOfWork>("base", new DependencyOverride<SqliteInfo>(_info)))
            {
                return pWork(db);
            }
        }
    }

    /// <summary>
    /// The client's scanning task: no scanner runs on the client, so every file is reported clean.
    /// </summary>
    public class DummyVirusScanningTask
    {
        public bool IsClean(string pFilePath)
        {
            return true;
        }
    }
}
