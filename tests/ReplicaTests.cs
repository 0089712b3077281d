/*
 * Drives local replicas, resolved from the container over real folders in a new temp directory,
 * and a remote replica over the folder-backed test server. Each test builds folders with Folder,
 * resolves one replica per folder through Local, then waits with Until for background indexing
 * before checking nodes, events, file copies, rsync deltas and stored stamps. Every replica
 * filters *.tmp and keeps its database and temp folder beside its root.
 */
using DB.Context;
using SyncLib.Database;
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
using Xunit;

public class ReplicaTests
{
    /// <summary>
    /// A new temp subdirectory for each test instance, so folder names can repeat across tests.
    /// </summary>
    readonly string _temp = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// xUnit makes a new instance for every test, so this runs before each one.
    /// </summary>
    public ReplicaTests() => SyncClientContainer.InitDependencies();

    string P(string path) => Path.Combine(_temp, path);

    /// <summary>
    /// Creates any subfolders first, then writes each file as "content of " plus its relative name,
    /// and returns the folder's full path; for example, "sub/b.txt" holds "content of sub/b.txt".
    /// </summary>
    string Folder(string name, params string[] files)
    {
        Directory.CreateDirectory(P(name));
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(name + "/" + file)));
            File.WriteAllText(P(name + "/" + file), "content of " + file);
        }
        return P(name);
    }

    /// <summary>
    /// The database file and temp folder lie beside the root, so they are outside the watched
    /// folder.
    /// </summary>
    ILocalReplica Local(string root) => SyncClientContainer.Get().Resolve<ILocalReplica>(new ParameterOverride("pInitializer", new LocalReplicaInitializer
    {
        Root = new DirectoryInfo(root),
        Info = new SqliteInfo(root + ".db"),
        LocationId = "here",
        WorkspaceName = "w",
        Filter = new PathFilter("*.tmp"),
        TempDirectoryPath = root + ".temp"
    }));

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, about ten seconds in all, then asserts once more so
    /// that a timeout fails the test.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition());
    }

    [Fact]
    public void ContainerMustBeInitialisedBeforeGet()
    {
        // A factory that returns null makes Get throw ArgumentNullException.
        SyncClientContainer.Init(() => null);
        Assert.Throws<ArgumentNullException>(() => SyncClientContainer.Get());
        var container = new UnityContainer();
        SyncClientContainer.Init(() => container);
        Assert.Same(container, SyncClientContainer.Get());
    }

    [Fact]
    public void IndexingMakesPendingUploadEventsAndSkipsFilteredPaths()
    {
        var local = Local(Folder("l", "a.txt", "skip.tmp", "sub/b.txt"));
        // Indexing runs on a background thread, so the test polls instead of checking at once.
        Until(() => local.GetNewEvents().Count == 3);
        Assert.Equal(Tuple.Create(true, "3 pending upload events"), local.SyncRequest());
        Assert.False(local.FullSyncRequired().Item1);
        // Only the top level is listed: a.txt and the sub directory, while skip.tmp is filtered
        // out.
        Assert.Equal(new[] { "a.txt", "sub" }, local.GetNodes("").Select(n => n.Path).OrderBy(p => p));
        Assert.Equal("sub/b.txt", local.GetFiles("sub").Single().Path);
        Assert.False(local.NodeExists("skip.tmp"));

        object sender = null;
        local.IndexingCompleted += (s, e) => sender = s;
        File.WriteAllText(P("l/a.txt"), "changed");
        // The write reaches the index through the watcher; "changed" is 7 bytes.
        Until(() => local.GetFileNode("a.txt").Size == 7 && sender == local);
    }

    [Fact]
    public void FileOperationsCopyFromTheOtherReplicaAndKeepTheIndex()
    {
        var source = Local(Folder("s", "f.txt", "d/g.txt"));
        var target = Local(Folder("t"));
        bool loaded = false;
        // The copies below read nodes from the source's index, so the test waits until its deepest
        // file has been indexed.
        Until(() => source.NodeExists("d/g.txt"));
        // Only this copy passes a callback, and it has already run when AddFile returns, as the
        // assert below shows.
        target.AddFile(source.GetFileNode("f.txt"), source, () => loaded = true);
        target.AddDirectory(source.GetDirectoryNode("d"));
        target.AddFile(source.GetFileNode("d/g.txt"), source);
        Assert.True(loaded);
        Assert.Equal(source.GetNode("f.txt").Hash, target.GetNode("f.txt").Hash);
        // Bytes 1 to 5 of "content of f.txt" are "onte": the start byte is included and the end
        // byte is not.
        Assert.Equal("onte"u8.ToArray(), target.GetFile(target.GetFileNode("f.txt"), 1, 5));
        Assert.Equal("d", target.GetDirectories("").Single().Path);

        File.WriteAllText(P("s/f.txt"), "new");
        // The source's own watcher picks up the change; "new" is 3 bytes.
        Until(() => source.GetFileNode("f.txt").Size == 3);
        target.UpdateFile(source.GetFileNode("f.txt"), source);
        Assert.Equal("new", File.ReadAllText(P("t/f.txt")));

        var node = target.GetFileNode("f.txt");
        // Marking the node hidden makes GetNode return null for it.
        target.UpdateNode(new FileNode { Path = node.Path, Hash = node.Hash, Size = node.Size, Mtime = node.Mtime, Hidden = true });
        Assert.Null(target.GetNode("f.txt"));

        target.Delete("d", NodeType.Directory);
        // Deleting the directory removes it from disk and drops its children from the index.
        Assert.False(Directory.Exists(P("t/d")) || target.NodeExists("d/g.txt"));
    }

    [Fact]
    public void RsyncDeltaRebuildsTheNewFile()
    {
        var old = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7919 % 251)).ToArray();
        var middle = old.ToArray();
        // Flipping one bit at byte 10000 of the 20000 changes only the block that holds it.
        middle[10000] ^= 1;
        // The three new versions are the one-byte change, the file twice over (40000 bytes) and a
        // 9000-byte prefix.
        foreach (var changed in new[] { middle, old.Concat(old).ToArray(), old[..9000] })
        {
            // The lengths 20000, 40000 and 9000 differ, so each case gets its own folders.
            var target = Local(Folder("t" + changed.Length));
            var source = Local(Folder("s" + changed.Length));
            File.WriteAllBytes(P("t" + changed.Length + "/f"), old);
            File.WriteAllBytes(P("s" + changed.Length + "/f"), changed);
            Until(() => target.NodeExists("f") && source.NodeExists("f"));
            // The target signs its old copy, the source answers with a delta against that
            // signature, and the target applies it.
            var delta = source.GetFileDelta("f", target.GetFileSignature("f"));
            target.UpdateFileRsync(source.GetFileNode("f"), source, delta);
            Assert.Equal(changed, File.ReadAllBytes(P("t" + changed.Length + "/f")));
            // For the one-byte change, the literal bytes in the delta total at most 2048, so
            // nearly all of the file was copied from the old copy.
            Assert.True(changed != middle || delta.Runs.Sum(r => r.Literal?.Length ?? 0) <= 2048);
        }
    }

    [Fact]
    public void AccountsAreTheSignedInUser() => Assert.Equal(new[] { Environment.UserName }, Local(Folder("l")).GetAccounts());

    [Fact]
    public void RemoteReplicaAnswersFromTheServerAndKeepsItsStampAcrossARestart()
    {
        // x.tmp is on the server, but the remote replica's filter hides it from node listings.
        var server = Folder("server", "s.txt", "sub/t.txt", "x.tmp");
        var local = Local(Folder("l"));
        // The remote replica shares the local replica's SyncTimers, so the stamps it sets are
        // saved in the local database.
        var remote = new ClientRemoteReplica(new FolderSyncClient(server), "w", new PathFilter("*.tmp"), local.SyncTimers);
        // No stamp has been stored yet, so a full sync is required.
        Assert.True(remote.FullSyncRequired().Item1);
        Assert.Equal(new[] { "s.txt", "sub" }, remote.GetNodes("").Select(n => n.Path).OrderBy(p => p));
        // Listing nodes stores the server's full-sync stamp.
        Assert.NotEqual(0, local.SyncTimers.FullsyncDstamp);
        // The first fetch reports all three server files, x.tmp included; the second reports none,
        // as the stored sync stamp has moved up.
        Assert.Equal(3, remote.GetNewEvents().Count);
        Assert.Empty(remote.GetNewEvents());
        Assert.False(remote.FullSyncRequired().Item1);
        local.AddFile((IFileNode)remote.GetNodes("").Single(n => n.Path == "s.txt"), remote);
        Assert.Equal("content of s.txt", File.ReadAllText(P("l/s.txt")));

        File.WriteAllText(P("server/s.txt"), "content of s.txt, changed");
        // A new remote replica over a new local replica of the same folder reads the stamp back
        // from the database, so only the file changed since is reported.
        var restarted = new ClientRemoteReplica(new FolderSyncClient(server), "w", Local(P("l")).SyncTimers);
        Assert.Equal("s.txt", restarted.GetNewEvents().Single().Path);
        var file = (IFileNode)restarted.GetNodes("").Single(n => n.Path == "s.txt");
        // The local copy is signed, the server side builds the delta, and the local replica
        // applies it.
        local.UpdateFileRsync(file, restarted, restarted.GetFileDelta("s.txt", local.GetFileSignature("s.txt")));
        Assert.Equal("content of s.txt, changed", File.ReadAllText(P("l/s.txt")));
    }
}
