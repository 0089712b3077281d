/*
 * Serves the server side of a sync to a local replica. Each file byte range or delta is fetched by
 * sending a request message through Client, tagged with this instance's SyncID and WorkspaceName,
 * and then waiting for the reply. Subclasses supply stamps, events and node listings.
 */
using DornevioLibrsync.DornevioFile;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Node;
using SyncLib.Syncing;
using System;
using System.Collections.Generic;
using System.Threading;
using RequestMessages = SyncLib.Messaging.Messages.Request;
using ResponseMessages = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Replica
{
    public abstract class RemoteReplica : IReplica
    {
        protected RemoteReplica(ISyncClient pClient, string pWorkspaceName)
        {
            Client = pClient;
            WorkspaceName = pWorkspaceName;
        }

        public ISyncClient Client { get; }
        public string WorkspaceName { get; }
        /// <summary>
        /// A new Guid per instance: every request from one instance carries the same id.
        /// </summary>
        public Guid SyncID { get; } = Guid.NewGuid();
        /// <summary>
        /// Stays CancellationToken.None until set; it goes with every request.
        /// </summary>
        public CancellationToken SyncCancellationToken { get; set; }
        public ISyncTimerComponent SyncTimers { get; protected set; }

        public abstract Tuple<bool, string> FullSyncRequired();
        public abstract List<Event> GetNewEvents();
        public abstract List<INodeInfo> GetNodes(string pRelativePath);

        public byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte)
        {
            var message = new RequestMessages.GetFile(SyncID, pNode.Path, pStartByte, pEndByte, WorkspaceName);
            // Blocks on Result until the reply arrives; a failed request surfaces here as an
            // AggregateException.
            return Client.Request<ResponseMessages.GetFile>(message, SyncCancellationToken).Result.Data;
        }

        public BraberiaFileDelta GetFileDelta(string pRelativePath, BraberiaFileSignature signature)
        {
            var message = new RequestMessages.GetFileDelta(SyncID, pRelativePath, signature, WorkspaceName);
            return Client.Request<ResponseMessages.GetFileDelta>(message, SyncCancellationToken).Result.Delta;
        }
    }
}
