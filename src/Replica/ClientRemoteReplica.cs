/*
 * Talks to the sync server for one workspace by turning full-sync checks, new-event queries and
 * node listings into request messages sent through ISyncClient. Each call blocks until the
 * response arrives. The new-event and node calls copy timestamps from the reply into the shared
 * SyncTimers, and node listings are filtered only when a PathFilter was supplied.
 */
using System;
using System.Collections.Generic;
using SyncLib.Database;
using SyncLib.Messaging;
using SyncLib.Node;
using SyncLib.Syncing;
using SyncLib.Utilities;
using RequestMessages = SyncLib.Messaging.Messages.Request;
using ResponseMessages = SyncLib.Messaging.Messages.Response;

namespace SyncLib.Replica
{
    public class ClientRemoteReplica : RemoteReplica
    {
        /// <summary>
        /// Stays null when the three-argument constructor is used, and GetNodes then returns the
        /// server's nodes unfiltered.
        /// </summary>
        private PathFilter PathFilter;

        public ClientRemoteReplica(ISyncClient pClient, string pWorkspaceName, ISyncTimerComponent timers)
             : base(pClient, pWorkspaceName)
        {
            SyncTimers = timers;
        }

        public ClientRemoteReplica(ISyncClient pClient, string pWorkspaceName, PathFilter pPathFilter, ISyncTimerComponent timers)
            : this(pClient, pWorkspaceName, timers)
        {
            PathFilter = pPathFilter;
        }

        public override Tuple<bool, string> FullSyncRequired()
        {
            // The request carries the last sync timestamp held in the database.
            var message = new RequestMessages.FullSyncRequired(SyncID, WorkspaceName)
            {
                LastSyncDstamp = SyncTimers.LastSyncDstampFromDatabase
            };
            var responseTask = Client.Request<ResponseMessages.FullSyncRequired>(message, this.SyncCancellationToken);
            // Wait blocks the calling thread, and a faulted or cancelled request surfaces here as
            // an AggregateException.
            responseTask.Wait();
            var response = responseTask.Result;

            return new Tuple<bool, string>(response.Required, response.Reason);
        }

        public override List<Event> GetNewEvents()
        {
            var message = new RequestMessages.GetNewEvents(SyncID, WorkspaceName)
            {
                LastSyncDstamp = SyncTimers.LastSyncDstampFromDatabase
            };
            var responseTask = Client.Request<ResponseMessages.GetNewEvents>(message, this.SyncCancellationToken);

            responseTask.Wait();
            var response = responseTask.Result;

            // Each GetNewEvents call overwrites SyncTimers.SyncDstamp with the value from the
            // reply before returning the events.
            SyncTimers.SyncDstamp = response.SyncDstamp;

            return response.Events;
        }

        public override List<INodeInfo> GetNodes(string pRelativePath)
        {
            var message = new RequestMessages.GetNodes(SyncID, pRelativePath, WorkspaceName);
            var responseTask = Client.Request<ResponseMessages.GetNodes>(message, this.SyncCancellationToken);
            responseTask.Wait();

            var response = responseTask.Result;
            // Every node listing overwrites the full-sync timestamp, even when the path filter
            // then removes every node.
            SyncTimers.FullsyncDstamp = response.FullSyncDstamp;
            var nodes = response.GetNodeInfos();
            if (PathFilter == null) return nodes;
            return PathFilter.Filter(nodes);
        }
    }
}
