/*
 * Keeps a SQLite index of the files and folders under a local replica's root, and records pending
 * upload events for paths that appear or change on disk. Every database access goes through Use,
 * which holds one lock per Archive and opens a fresh unit of work for just that call. Calls on one
 * instance therefore run one at a time, and anything read must be turned into a list or scalar
 * before Use returns. Index walks the disk depth first. The add and update methods change the disk
 * and then rebuild the row from what is now there. Reads turn rows into node objects and leave
 * hidden rows out unless asked.
 */
using DB.Context;
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Syncing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace SyncLib.Archive
{
    public interface IArchive
    {
        ISyncTimerComponent SyncTimers { get; set; }
        bool UsePathFilter { get; set; }
        event EventHandler IndexingStarted;
        event EventHandler IndexingCompleted;
        void Index(string pRelativePath);
        Tuple<bool, string> SyncRequest();
        Tuple<bool, string> FullSyncRequired();
        List<Event> GetNewEvents();
        void Delete(string pRelativePath, NodeType pNodeType);
        void AddFile(IFileNode pNode, IReplica pReplica, DummyVirusScanningTask pScanningTask, Action LoadCompleted);
        void UpdateFile(IFileNode pNode, IReplica pReplica, DummyVirusScanningTask pScanningTask, Action LoadCompleted);
        void UpdateFileRsync(IFileNode pNode, IReplica pReplica, BraberiaFileDelta delta, Action LoadCompleted);
        void AddDirectory(IDirectoryNode pNode);
        List<IFileNode> GetFiles(string pRelativePath);
        List<IDirectoryNode> GetDirectories(string pRelativePath);
        IFileNode GetFileNode(string pRelativePath);
        IDirectoryNode GetDirectoryNode(string pRelativePath);
        void UpdateNode(INodeInfo pNode);
        byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);
        INodeInfo GetNode(string pRelativePath, bool pIncludeHidden);
        List<INodeInfo> GetNodes(string pRelativePath, bool pIncludeHidden);
        bool NodeExists(string pRelativePath, bool pIncludeHidden);
    }

    public class Archive : IArchive
    {
        private readonly object _lock = new object();
        private readonly LocalReplica _replica;
        private readonly SqliteInfo _info;
        private readonly IFileSystemActions _fileSystem;

        public Archive(LocalReplica replica, SqliteInfo info, IFileSystemActions pFilesystemActions)
        {
            _replica = replica;
            _info = info;
            _fileSystem = pFilesystemActions;
        }

        public ISyncTimerComponent SyncTimers { get; set; }
        public bool UsePathFilter { get; set; }
        public event EventHandler IndexingStarted;
        public event EventHandler IndexingCompleted;

        private string Workspace => _replica.WorkspaceName;

        private T Use<T>(Func<IArchiveUnitOfWork, T> pWork)
        {
            lock (_lock)
            {
                // The unit of work is resolved by the name archive, with this archive's SqliteInfo
                // overriding the constructor dependency. It is disposed as soon as pWork returns.
                using (var db = SyncClientContainer.Get().Resolve<IArchiveUnitOfWork>("archive", new DependencyOverride<SqliteInfo>(_info)))
                {
                    return pWork(db);
                }
            }
        }

        private void Use(Action<IArchiveUnitOfWork> pWork) => Use(db => { pWork(db); return 0; });

        /// <summary>
        /// Writes index rows for what is on disk at the path and below it, with a pending Upload
        /// event for each new or changed path.
        /// </summary>
        public void Index(string pRelativePath)
        {
            // Both indexing events are raised outside the lock. IndexingCompleted is not raised if
            // the walk throws.
            IndexingStarted?.Invoke(this, EventArgs.Empty);
            Use(db => IndexPath(db, pRelativePath));
            IndexingCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void IndexPath(IArchiveUnitOfWork db, string pPath)
        {
            // An excluded folder is skipped together with everything below it, because the return
            // comes before the recursion.
            if (UsePathFilter && _replica.PathFilter.IsExcluded(pPath)) return;

            var file = new FileInfo(_fileSystem.FullPath(pPath));
            // FileInfo.Exists is false for a folder, so folders are detected separately. A path
            // that is neither a file nor a folder gets no event and no row.
            bool isDirectory = Directory.Exists(file.FullName);
            // The root arrives as the empty path; it gets no row or event and is only walked.
            var row = pPath.Length > 0 ? db.Nodes.GetFirstByPath(pPath, Workspace) : null;
            // A path is written when it has no row yet, or when it is a file whose length or UTC
            // write time in ticks differs from its row. Folders that already have a row are never
            // rewritten. Example: a row with Size 10 and a file now 12 bytes long gives an Update
            // event.
            if (pPath.Length > 0 && (isDirectory || file.Exists)
                && (row == null || !isDirectory && (row.Size != file.Length || row.Mtime != file.LastWriteTimeUtc.Ticks)))
            {
                // An event is made only when CreateIfParentExists returns null and the first
                // stored event for the path is not already Pending, so indexing an unsynced change
                // again adds no second one. SyncStatus is left unset and so takes Pending.
                if (db.Events.CreateIfParentExists(pPath) == null && db.Events.GetByPath(pPath)?.SyncStatus != SyncStatus.Pending.ToString())
                {
                    db.Events.Create(pPath, new ClientEventInfo
                    {
                        Path = pPath,
                        EventType = row == null ? EventType.Create : EventType.Update,
                        NodeType = isDirectory ? NodeType.Directory : NodeType.File,
                        SyncDirection = SyncDirection.Upload
                    });
                }
                WriteRow(db, pPath);
            }

            if (isDirectory)
            {
                foreach (var entry in Directory.EnumerateFileSystemEntries(file.FullName))
                {
                    IndexPath(db, _fileSystem.RelativePath(entry));
                }
            }
        }

        /// <summary>
        /// Every column is rebuilt from the disk, so the row matches what a later Index will
        /// compare against.
        /// </summary>
        private void WriteRow(IArchiveUnitOfWork db, string pPath)
        {
            var file = new FileInfo(_fileSystem.FullPath(pPath));
            // The directory attribute decides the type. Folders get size 0 and no hash; files get
            // a SHA-256 of their whole content.
            bool isDirectory = file.Attributes.HasFlag(FileAttributes.Directory);
            var row = db.Nodes.GetFirstByPath(pPath, Workspace);
            if (row == null)
            {
                row = new Database.Node { Path = pPath, Parent = Database.Node.ParentOf(pPath), WorkspaceName = Workspace };
                db.Nodes.Add(row);
            }
            row.Type = isDirectory ? NodeType.Directory : NodeType.File;
            row.Size = isDirectory ? 0 : file.Length;
            row.Hash = isDirectory ? null : _fileSystem.GetHash(pPath);
            row.Mtime = file.LastWriteTimeUtc.Ticks;
            row.Ctime = file.CreationTimeUtc.Ticks;
            row.Hidden = file.Attributes.HasFlag(FileAttributes.Hidden);
            row.ReadOnly = file.IsReadOnly;
            db.Save();
        }

        public Tuple<bool, string> SyncRequest()
        {
            // The list is materialized inside Use and only counted afterwards; three pending
            // uploads give (true, "3 pending upload events").
            var pending = Use(db => db.Events.GetByStatusAndDirection(new ClientEventInfo { SyncStatus = SyncStatus.Pending, SyncDirection = SyncDirection.Upload })).Count;
            return new Tuple<bool, string>(pending > 0, pending + " pending upload events");
        }

        /// <summary>
        /// This and GetNewEvents pass the replica's workspace and location with a null account
        /// list.
        /// </summary>
        public Tuple<bool, string> FullSyncRequired() => Use(db => db.Events.FullSyncRequired(Workspace, _replica.LocationId, null));

        public List<Event> GetNewEvents() => Use(db => db.Events.GetNewEvents(Workspace, _replica.LocationId, null));

        public void Delete(string pRelativePath, NodeType pNodeType) => Use(db =>
        {
            // The disk entry is removed first; if that throws, the row stays.
            _fileSystem.Delete(pRelativePath, pNodeType);
            db.Nodes.DeleteNode(pRelativePath, Workspace, pNodeType);
        });

        /// <summary>
        /// Copies the file's bytes from the replica into the temp folder and, once scanned clean,
        /// into the root.
        /// </summary>
        public void AddFile(IFileNode pNode, IReplica pReplica, DummyVirusScanningTask pScanningTask, Action LoadCompleted)
        {
            // The whole file is fetched in one GetFile call from byte 0 to Size and held in memory
            // before it is written to a new temp file.
            var temp = TempFile();
            File.WriteAllBytes(temp, pReplica.GetFile(pNode, 0, pNode.Size));
            // A file that fails the scan is removed from temp. The root, the row and LoadCompleted
            // are then left untouched.
            if (!pScanningTask.IsClean(temp))
            {
                File.Delete(temp);
                return;
            }
            MoveIn(pNode, temp, LoadCompleted);
        }

        public void UpdateFile(IFileNode pNode, IReplica pReplica, DummyVirusScanningTask pScanningTask, Action LoadCompleted)
        {
            AddFile(pNode, pReplica, pScanningTask, LoadCompleted);
        }

        public void UpdateFileRsync(IFileNode pNode, IReplica pReplica, BraberiaFileDelta delta, Action LoadCompleted)
        {
            var temp = TempFile();
            // The current local file at the node's path is the base the delta is applied to. The
            // result goes to a separate temp file, so the base is not overwritten while it is
            // being read.
            _fileSystem.ApplyDelta(pNode.Path, delta, temp);
            MoveIn(pNode, temp, LoadCompleted);
        }

        private string TempFile()
        {
            Directory.CreateDirectory(_replica.TempDirectoryPath);
            // A new GUID in N format, 32 hex digits, gives each download its own temp name.
            return Path.Combine(_replica.TempDirectoryPath, Guid.NewGuid().ToString("N"));
        }

        private void MoveIn(IFileNode pNode, string pTempFile, Action LoadCompleted)
        {
            Use(db =>
            {
                // The move replaces any existing file. The node's Mtime is set before WriteRow
                // reads the file back, so the row's Mtime matches the disk and the next Index does
                // not see the file as changed.
                _fileSystem.MoveIn(pTempFile, pNode.Path, pNode.Mtime);
                WriteRow(db, pNode.Path);
            });
            LoadCompleted?.Invoke();
        }

        public void AddDirectory(IDirectoryNode pNode) => Use(db =>
        {
            _fileSystem.CreateDirectory(pNode.Path);
            WriteRow(db, pNode.Path);
        });

        public void UpdateNode(INodeInfo pNode) => Use(db =>
        {
            var row = db.Nodes.GetFirstByPath(pNode.Path, Workspace);
            // An unknown path is ignored. Only size, time, hash and the hidden flag are copied,
            // and the disk is not touched.
            if (row == null) return;
            row.Size = pNode.Size;
            row.Mtime = pNode.Mtime;
            row.Hash = pNode.Hash;
            row.Hidden = pNode.Hidden;
            db.Save();
        });

        public byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte) => _fileSystem.GetBytes(pNode.Path, pStartByte, pEndByte);

        public INodeInfo GetNode(string pRelativePath, bool pIncludeHidden) => ToNodeInfo(Use(db => db.Nodes.GetFirstByPath(pRelativePath, Workspace)), pIncludeHidden);

        public List<INodeInfo> GetNodes(string pRelativePath, bool pIncludeHidden) =>
            Use(db => db.Nodes.GetByParent(pRelativePath, Workspace).ToList()).Select(row => ToNodeInfo(row, pIncludeHidden)).Where(node => node != null).ToList();

        public bool NodeExists(string pRelativePath, bool pIncludeHidden) => GetNode(pRelativePath, pIncludeHidden) != null;

        public List<IFileNode> GetFiles(string pRelativePath) => GetNodes(pRelativePath, false).OfType<IFileNode>().ToList();

        public List<IDirectoryNode> GetDirectories(string pRelativePath) => GetNodes(pRelativePath, false).OfType<IDirectoryNode>().ToList();

        public IFileNode GetFileNode(string pRelativePath) => GetNode(pRelativePath, false) as IFileNode;

        public IDirectoryNode GetDirectoryNode(string pRelativePath) => GetNode(pRelativePath, false) as IDirectoryNode;

        private static INodeInfo ToNodeInfo(Database.Node pRow, bool pIncludeHidden)
        {
            if (pRow == null || pRow.Hidden && !pIncludeHidden) return null;
            // Create picks FileNode or DirectoryNode from the row's type, and the IFileNode and
            // IDirectoryNode casts in the callers depend on that.
            var node = NodeInfo.Create(pRow.Type);
            node.Path = pRow.Path;
            node.Size = pRow.Size;
            node.Mtime = pRow.Mtime;
            node.Hash = pRow.Hash;
            node.Hidden = pRow.Hidden;
            return node;
        }
    }
}
