using DB.Context;
using SyncLib.Utilities;
using System.IO;

namespace SyncLib.Replica
{
    /// <summary>
    /// What a local replica is built from: its folder, archive, ids, path filter and temp folder.
    /// </summary>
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
