/*
 * Implements the client's local replica by passing most node, file and event work to an IArchive
 * resolved from SyncClientContainer. The constructor copies the initializer settings and resolves
 * file system actions bound to this replica. It passes those actions and the database info into
 * the Archive, shares one SyncTimerComponent with it, and forwards its indexing events before
 * starting the queue. File signatures and deltas come straight from the file system actions, not
 * from the Archive, and GetNodes runs the Archive's result through the replica's path filter.
 */
using SyncLib.Archive;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Syncing;
using SyncLib.Utilities;
using System;
using System.Collections.Generic;
using Unity;
using Unity.Resolution;
using log4net;
using DornevioLibrsync.DornevioFile;
using DB.Context;

namespace SyncLib.Replica
{
    public class ClientLocalReplica : LocalReplica
    {
        /// <summary>
        /// Logs under the LocalReplica type's name and receives errors, while SyncLog gets the
        /// per-workspace sync messages.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocalReplica));
        private ILog SyncLog;

        public ClientLocalReplica(LocalReplicaInitializer pInitializer)
            : base(new LocalDirectoryNode(new LocalRootNode(pInitializer.Root)))
        {
            DbInfo = pInitializer.Info;
            LocationId = pInitializer.LocationId;
            WorkspaceName = pInitializer.WorkspaceName;
            PathFilter = pInitializer.Filter;
            TempDirectoryPath = pInitializer.TempDirectoryPath;

            // Depends on WorkspaceName, assigned just above, to pick the per-workspace log.
            SyncLog = global::Utilities.SyncLog.GetLogger(WorkspaceName);

            // SyncClientContainer must already be initialised or Get throws. The "pLocalReplica"
            // override binds the resolved actions to this replica.
            _ClientFileSystemActions = SyncClientContainer.Get().Resolve<IFileSystemActions>(
                new ParameterOverride("pLocalReplica", this));

            var container = SyncClientContainer.Get();

            // The overrides apply only to the Archive.Archive constructor. They hand it this
            // replica, the database info and the same file system actions that GetFileSignature
            // and GetFileDelta use.
            this.Archive = container.Resolve<IArchive>(
                new ParameterOverrides
                {
                    { "replica", this },
                    { "info", pInitializer.Info },
                    { "pFilesystemActions", _ClientFileSystemActions }
                }.OnType<Archive.Archive>());

            // The replica and its archive share this one timer component.
            this.SyncTimers = new SyncTimerComponent(SyncLog, DbInfo);
            this.Archive.SyncTimers = this.SyncTimers;

            // The handlers raise the archive's indexing events again with this replica as the
            // sender.
            this.Archive.IndexingStarted += (sender, e) => { this.InvokeIndexStarted(this, e); };
            this.Archive.IndexingCompleted += (sender, e) => { this.InvokeIndexCompleted(this, e); };

            this.Archive.UsePathFilter = true;

            // Runs last, after the archive, timers and event handlers are in place.
            StartReadingQueue();
        }

        public override void LogSyncInfo(string info)
        {
            SyncLog.Info(info);
        }

        public override void LogError(string info, Exception ex)
        {
            Log.Error(info, ex);
        }

        public override Tuple<bool, string> SyncRequest()
        {
            return Archive.SyncRequest();
        }

        public override Tuple<bool, string> FullSyncRequired()
        {
            return Archive.FullSyncRequired();
        }

        public override List<Event> GetNewEvents()
        {
            return Archive.GetNewEvents();
        }

        public override List<string> GetAccounts()
        {
            // Resolved from SynclibContainer rather than SyncClientContainer, with the workspace
            // name passed as the "nmsa" constructor argument.
            var container = SynclibContainer.Get();
            var archiveData = container.Resolve<IArchiveDataFactory>(
                new ParameterOverride("nmsa", this.WorkspaceName));

            return archiveData.GetAccounts();
        }

        /// <summary>
        /// The client does nothing when an event is handled.
        /// </summary>
        public override void EventHandled(Event @event)
        {
        }

        public override void Delete(string pRelativePath, NodeType pNodeType)
        {
            Archive.Delete(pRelativePath, pNodeType);
        }

        public override void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            // Each call creates a fresh DummyVirusScanningTask and passes it to the archive along
            // with the remote replica and the completion callback.
            var virusScanningTask = new DummyVirusScanningTask();
            Archive.AddFile(pNode, pRemoteReplica, virusScanningTask, LoadCompleted);
        }

        public override void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null)
        {
            var virusScanningTask = new DummyVirusScanningTask();
            Archive.UpdateFile(pNode, pRemoteReplica, virusScanningTask, LoadCompleted);
        }

        public override void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, BraberiaFileDelta delta, Action LoadCompleted = null)
        {
            // The rsync update path passes no scanning task to the archive.
            Archive.UpdateFileRsync(pNode, pRemoteReplica, delta, LoadCompleted);
        }

        public override void AddDirectory(IDirectoryNode pNode)
        {
            Archive.AddDirectory(pNode);
        }

        public override List<IFileNode> GetFiles(string pRelativePath)
        {
            return Archive.GetFiles(pRelativePath);
        }

        public override List<IDirectoryNode> GetDirectories(string pRelativePath)
        {
            return Archive.GetDirectories(pRelativePath);
        }

        public override IFileNode GetFileNode(string pRelativePath)
        {
            return Archive.GetFileNode(pRelativePath);
        }

        public override IDirectoryNode GetDirectoryNode(string pRelativePath)
        {
            return Archive.GetDirectoryNode(pRelativePath);
        }

        public override void UpdateNode(INodeInfo pNode)
        {
            Archive.UpdateNode(pNode);
        }

        public override byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte)
        {
            return Archive.GetFile(pNode, pStartByte, pEndByte);
        }

        public override INodeInfo GetNode(string pRelativePath)
        {
            // GetNode, GetNodes and NodeExists all pass false as the archive's second argument.
            return Archive.GetNode(pRelativePath, false);
        }

        public override List<INodeInfo> GetNodes(string pRelativePath)
        {
            // Unlike GetNode, this method passes the list through the replica's PathFilter before
            // returning it.
            return base.PathFilter.Filter(Archive.GetNodes(pRelativePath, false));
        }

        public override bool NodeExists(string pRelativePath)
        {
            return Archive.NodeExists(pRelativePath, false);
        }

        public override BraberiaFileSignature GetFileSignature(string pRelativePath)
        {
            return _ClientFileSystemActions.GetFileSignature(pRelativePath);
        }

        public override BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature)
        {
            return _ClientFileSystemActions.GetFileDelta(pRelativePath, signature);
        }
    }
}
