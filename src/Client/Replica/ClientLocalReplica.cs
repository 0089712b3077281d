/*
 * Builds a local replica rooted at the initializer's directory, with an archive and file-system
 * actions resolved from SyncClientContainer. The archive's indexing start and end events are
 * raised again with the replica as sender. Sync-permission and full-sync checks are handed to the
 * file-system actions. Sync info goes to a per-workspace log, and errors go to a shared class
 * logger.
 */
namespace SyncLib.Client.Replica
{
    using System;

    using DB.Nodes;

    using log4net;

    using SyncLib.Archive;
    using SyncLib.Node;
    using SyncLib.Replica;

    using Unity;
    using Unity.Resolution;

    using Utilities;

    public class ClientLocalReplica : LocalReplica
    {
        /// <summary>
        /// The logger is keyed to the base LocalReplica type, so every replica's errors share that
        /// logger name.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(SyncLib.Replica.LocalReplica));

        private ILog SyncLog;

        public ClientLocalReplica(ClientLocalReplicaInitializer initializer)
            : base(new LocalDirectoryNode(new LocalRootNode(initializer.Root)))
        {
                this.LocationId = initializer.LocationId;
                this.WorkspaceName = initializer.Workspacename;
                this.PathFilter = initializer.Filter;
                this.WorkspaceId = initializer.WorkspaceId;
                // Depends on WorkspaceName, which is assigned just above.
                SyncLog = global::Utilities.SyncLog.GetLogger(this.WorkspaceName);
                // The overrides pass this replica and the initializer's database info into the
                // archive's constructor, so the container must already be initialized.
                this.Archive = SyncClientContainer.Get().Resolve<IArchive>(new ResolverOverride[] { new ParameterOverrides {
                        { "replica", this },
                        { "info", initializer.Info }
                    } });

                // Resolved after Archive is set, because the actions receive that same archive
                // instance.
                this._FileSystemActions = SyncClientContainer.Get().Resolve<IFileSystemActions>(new ResolverOverride[] { new ParameterOverride("archive", this.Archive) });
                this.Archive.IndexingStarted += (sender, e) =>
                {
                    this.InvokeIndexStarted(this, e);
                };
                this.Archive.IndexingCompleted += (sender, e) =>
                {
                    this.InvokeIndexCompleted(this, e);
                };
                // Queue reading starts only after the archive, the actions and the event
                // forwarding are in place.
                this.StartReadingQueue();
        }

        public override void LogSyncInfo(string info)
        {
            SyncLog.Info(info);
        }

        public override void LogError(string info, Exception ex)
        {
            Log.Error(info, ex);
        }

        public override Tuple<bool, string> SyncAllowed(string pWorkspaceName)
        {
            return this._FileSystemActions.SyncAllowed(pWorkspaceName);
        }

        public override Tuple<bool, string> FullSyncRequired()
        {
            return this._FileSystemActions.FullSyncRequired(this.WorkspaceName);
        }
    }
}
