/*
 * Declares the two sides of a sync peer. IReplica is the source side: a replica hands out a byte
 * range of a file, or a delta of its own copy against a caller's signature. ILocalReplica adds
 * what the client folder needs besides that: indexing events, the sync stamps, logging, the event
 * queue, node queries, and operations that change the folder and its index, each taking the
 * replica to copy from.
 */
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Node;
using SyncLib.Syncing;
using System;
using System.Collections.Generic;

namespace SyncLib.Replica
{
    public interface IReplica
    {
        byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);
        /// <summary>
        /// The signature describes the caller's old copy; the returned delta lets the caller
        /// rebuild this replica's newer copy, as UpdateFileRsync does.
        /// </summary>
        BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature);
    }

    public interface ILocalReplica : IReplica
    {
        event EventHandler IndexingStarted;
        event EventHandler IndexingCompleted;
        ISyncTimerComponent SyncTimers { get; }
        void LogSyncInfo(string info);
        void LogError(string info, Exception ex);
        Tuple<bool, string> SyncRequest();
        Tuple<bool, string> FullSyncRequired();
        List<Event> GetNewEvents();
        List<string> GetAccounts();
        void Delete(string pRelativePath, NodeType pNodeType);
        /// <summary>
        /// pRemoteReplica is the replica the content is read from; it may be a remote replica or
        /// another local one.
        /// </summary>
        void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, BraberiaFileDelta delta, Action LoadCompleted = null);
        void AddDirectory(IDirectoryNode pNode);
        List<IFileNode> GetFiles(string pRelativePath);
        List<IDirectoryNode> GetDirectories(string pRelativePath);
        IFileNode GetFileNode(string pRelativePath);
        IDirectoryNode GetDirectoryNode(string pRelativePath);
        void UpdateNode(INodeInfo pNode);
        INodeInfo GetNode(string pRelativePath);
        List<INodeInfo> GetNodes(string pRelativePath);
        bool NodeExists(string pRelativePath);
        BraberiaFileSignature GetFileSignature(string pRelativePath);
    }
}
