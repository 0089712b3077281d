/*
 * Carries the six values that ClientLocalReplica's constructor reads: ids, root folder, workspace
 * name, database info and path filter.
 */
namespace SyncLib.Client.Replica
{
    using global::Utilities;

    using System;
    using System.IO;

    using DB.Context;

    public struct ClientLocalReplicaInitializer
    {
        public Guid WorkspaceId;
        
        public Guid LocationId;
        
        public DirectoryInfo Root;
        
        public string Workspacename;
        
        public SqliteInfo Info;

        public SyncLib.Utilities.PathFilter Filter;
    }
}
