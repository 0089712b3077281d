// Syncs a local folder from a server folder through the replicas, as a caller of the library does:
//   dotnet run --project example -- LOCAL_FOLDER SERVER_FOLDER
using DB.Context;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Utilities;
using SyncServer;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Unity;
using Unity.Resolution;

// The local folder to sync comes from the first argument and the server folder from the second.
var root = new DirectoryInfo(args[0]);
// TrimEnd drops a trailing slash, so the archive folder sits beside the root rather than inside
// it. For example, /data/docs/ gives /data/docs.synclib rather than a folder that indexing would
// walk.
var archiveFolder = root.FullName.TrimEnd('/') + ".synclib";
Directory.CreateDirectory(archiveFolder);

SyncClientContainer.InitDependencies();
var initializer = new LocalReplicaInitializer
{
    Root = root,
    Info = new SqliteInfo(Path.Combine(archiveFolder, "archive.db")),
    LocationId = Environment.MachineName,
    WorkspaceName = "example",
    Filter = new PathFilter("*.tmp", "~*"),
    TempDirectoryPath = Path.Combine(archiveFolder, "temp")
};
var indexed = new ManualResetEventSlim();
// The initializer is handed to the container as the constructor argument named pInitializer. The
// archive database and the temp folder both live under the archive folder.
var local = SyncClientContainer.Get().Resolve<ILocalReplica>(new ParameterOverride("pInitializer", initializer));
local.IndexingCompleted += (sender, e) => indexed.Set();
// Waits at most ten seconds for indexing to finish. The result of Wait is not checked, so after a
// timeout the run goes on with whatever the index holds.
indexed.Wait(TimeSpan.FromSeconds(10));

var remote = new ClientRemoteReplica(new FolderSyncClient(args[1]), "example", initializer.Filter, local.SyncTimers);
Console.WriteLine($"Full sync required: remote {remote.FullSyncRequired()}, local {local.FullSyncRequired()}");

// Only the top level of the server folder is compared. Each entry takes the first branch that
// fits: a missing folder, a missing file, then an existing file whose hash differs.
foreach (var node in remote.GetNodes(""))
{
    if (node is IDirectoryNode directory && !local.NodeExists(node.Path))
    {
        local.AddDirectory(directory);
        Console.WriteLine("Added folder " + node.Path);
    }
    else if (node is IFileNode file && !local.NodeExists(node.Path))
    {
        local.AddFile(file, remote);
        Console.WriteLine("Fetched " + node.Path);
    }
    else if (node is IFileNode changed && local.GetNode(node.Path).Hash != node.Hash)
    {
        // The local copy's signature goes to the server, which returns a delta that rebuilds the
        // server's version from the local bytes.
        var delta = remote.GetFileDelta(node.Path, local.GetFileSignature(node.Path));
        local.UpdateFileRsync(changed, remote, delta);
        Console.WriteLine($"Updated {node.Path} with a delta of {delta.Runs.Count} runs");
    }
}

var events = remote.GetNewEvents();
Console.WriteLine($"Remote events since the last sync: {events.Count} {string.Join(" ", events.Select(e => e.Path))}");
Console.WriteLine("Local nodes: " + string.Join(" ", local.GetNodes("").Select(n => $"{n.Path} ({n.Type}, {n.Size} bytes)")));
Console.WriteLine("Sync request: " + local.SyncRequest());
Console.WriteLine("Local events: " + string.Join(" ", local.GetNewEvents().Select(e => $"{e.Path} ({e.EventType} {e.SyncDirection})")));
Console.WriteLine("Accounts: " + string.Join(" ", local.GetAccounts()));
