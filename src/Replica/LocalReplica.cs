/*
 * Holds the shared state of a client replica and its background indexing loop, and leaves every
 * sync operation to the concrete class as an abstract member. StartReadingQueue watches RootNode's
 * folder recursively and feeds each created, changed or renamed path into a blocking queue. A
 * single background thread drains that queue in order, turns each full path into a root-relative
 * one and asks Archive to index it, logging failures and going on. Archive and
 * _ClientFileSystemActions must be set before StartReadingQueue, because the thread uses them as
 * soon as it takes the root path.
 */
using DB.Context;
using DornevioLibrsync.DornevioFile;
using SyncLib.Archive;
using SyncLib.Database;
using SyncLib.Node;
using SyncLib.Syncing;
using SyncLib.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SyncLib.Replica
{
    /// <summary>
    /// A folder on disk with its archive; a background reader keeps the archive's index of the
    /// folder up to date.
    /// </summary>
    public abstract class LocalReplica : ILocalReplica
    {
        /// <summary>
        /// Full paths waiting to be indexed: watcher callbacks add to it from their own threads,
        /// and the single reader thread takes them first in, first out, one path at a time.
        /// </summary>
        private readonly BlockingCollection<string> _queue = new BlockingCollection<string>();
        /// <summary>
        /// The field keeps the watcher reachable for as long as the replica is.
        /// </summary>
        private FileSystemWatcher _watcher;

        protected LocalReplica(LocalDirectoryNode pRootNode)
        {
            RootNode = pRootNode;
        }

        public LocalDirectoryNode RootNode { get; }
        public SqliteInfo DbInfo { get; protected set; }
        public string LocationId { get; protected set; }
        public string WorkspaceName { get; protected set; }
        public PathFilter PathFilter { get; protected set; }
        public string TempDirectoryPath { get; protected set; }
        public IArchive Archive { get; protected set; }
        public ISyncTimerComponent SyncTimers { get; protected set; }
        /// <summary>
        /// Set by the subclass; the indexing thread uses its RelativePath to turn watcher paths
        /// into archive paths.
        /// </summary>
        protected IFileSystemActions _ClientFileSystemActions;

        public event EventHandler IndexingStarted;
        public event EventHandler IndexingCompleted;

        /// <summary>
        /// C# lets only the declaring class raise an event, so subclasses raise IndexingStarted
        /// through this; with no handler attached nothing happens.
        /// </summary>
        protected void InvokeIndexStarted(object sender, EventArgs e)
        {
            IndexingStarted?.Invoke(sender, e);
        }

        /// <summary>
        /// Same for IndexingCompleted; the tests expect the replica itself as the sender.
        /// </summary>
        protected void InvokeIndexCompleted(object sender, EventArgs e)
        {
            IndexingCompleted?.Invoke(sender, e);
        }

        /// <summary>
        /// Starts the background reader: it has the archive index the whole root once, then each
        /// path that the watcher on the root queues.
        /// </summary>
        protected void StartReadingQueue()
        {
            // IncludeSubdirectories makes changes at any depth under the root raise events, not
            // only those of direct children.
            _watcher = new FileSystemWatcher(RootNode.FullPath) { IncludeSubdirectories = true };
            _watcher.Created += Enqueue;
            _watcher.Changed += Enqueue;
            _watcher.Renamed += Enqueue;
            // Raising starts only after all three handlers are attached.
            _watcher.EnableRaisingEvents = true;
            // Queueing the root starts a full index as soon as the thread runs; the root is mapped
            // to the empty relative path below.
            _queue.Add(RootNode.FullPath);
            // IsBackground lets the process exit while this thread is still waiting on the queue.
            new Thread(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty; the queue is private and
                // never completed here, so the loop lasts as long as the process.
                foreach (var path in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        // The root becomes "" so Archive indexes from the top; any other path,
                        // such as sub/b.txt under the root, is passed relative to the root.
                        Archive.Index(path == RootNode.FullPath ? "" : _ClientFileSystemActions.RelativePath(path));
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps one failing path from ending the thread and stopping
                        // all later indexing.
                        LogError("Indexing failed: " + path, ex);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs on the watcher's threads; for a rename, FullPath is the new name.
        /// </summary>
        private void Enqueue(object sender, FileSystemEventArgs e)
        {
            _queue.Add(e.FullPath);
        }

        public abstract void LogSyncInfo(string info);
        public abstract void LogError(string info, Exception ex);
        public abstract Tuple<bool, string> SyncRequest();
        public abstract Tuple<bool, string> FullSyncRequired();
        public abstract List<Event> GetNewEvents();
        public abstract List<string> GetAccounts();
        /// <summary>
        /// Not part of ILocalReplica, so a caller needs the concrete type to reach it.
        /// </summary>
        public abstract void EventHandled(Event @event);
        public abstract void Delete(string pRelativePath, NodeType pNodeType);
        public abstract void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        public abstract void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        public abstract void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, BraberiaFileDelta delta, Action LoadCompleted = null);
        public abstract void AddDirectory(IDirectoryNode pNode);
        public abstract List<IFileNode> GetFiles(string pRelativePath);
        public abstract List<IDirectoryNode> GetDirectories(string pRelativePath);
        public abstract IFileNode GetFileNode(string pRelativePath);
        public abstract IDirectoryNode GetDirectoryNode(string pRelativePath);
        public abstract void UpdateNode(INodeInfo pNode);
        public abstract byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);
        public abstract INodeInfo GetNode(string pRelativePath);
        public abstract List<INodeInfo> GetNodes(string pRelativePath);
        public abstract bool NodeExists(string pRelativePath);
        public abstract BraberiaFileSignature GetFileSignature(string pRelativePath);
        public abstract BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature);
    }
}
