/*
 * Gathers the settings a local replica is built from, which the tests pass to the container as
 * pInitializer.
 */
using DB.Context;
using SyncLib.Utilities;
using System.IO;

namespace SyncLib.Replica
{
    public class LocalReplicaInitializer
    {
        public DirectoryInfo Root { get; set; }
        public SqliteInfo Info { get; set; }
        public string LocationId { get; set; }
        public string WorkspaceName { get; set; }
        public PathFilter Filter { get; set; }
        public string TempDirectoryPath { get; set; }
    }
}
