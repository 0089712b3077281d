/*
 * Exercises the client archive's Events, Nodes and Settings repositories against a new SQLite file
 * for each test. Each test opens units of work over the file named in _db, writes through the
 * repositories and checks what the queries return. Parallel test runs are turned off for the whole
 * test assembly, so no two tests run at once.
 */
using DB.Context;
using SyncLib.Database;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ArchiveTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own database file in the
    /// temp folder.
    /// </summary>
    readonly string _db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    /// <summary>
    /// Each call opens a new unit of work on the same file, which lets a test reopen the data to
    /// check that it was saved.
    /// </summary>
    ClientArchiveUnitOfWork Open() => new ClientArchiveUnitOfWork(new ClientArchiveContext(new SqliteInfo(_db)));

    /// <summary>
    /// Events made this way are later found as pending, with the given direction and priority.
    /// </summary>
    Event Pending(ClientArchiveUnitOfWork db, string path, SyncDirection direction, bool prio = false) =>
        db.Events.Create(path, new ClientEventInfo { Path = path, EventType = EventType.Create, SyncDirection = direction, HighPriority = prio });

    /// <summary>
    /// Parent comes from Node.ParentOf, and every node goes to workspace "w", the name the queries
    /// below use.
    /// </summary>
    void AddNode(ClientArchiveUnitOfWork db, string path, NodeType type, string hash = null, long size = 0) =>
        db.Nodes.Add(new Node { Path = path, Parent = Node.ParentOf(path), Type = type, Hash = hash, Size = size, WorkspaceName = "w" });

    [Fact]
    public void EventsNodesAndSettingsSurviveReopening()
    {
        // The first unit of work writes and saves one of each kind; the second opens the file anew
        // to read them back.
        using (var db = Open())
        {
            Pending(db, "a.txt", SyncDirection.Upload);
            AddNode(db, "a.txt", NodeType.File, "h", 3);
            db.Settings.SetValue("SyncDstamp", "42");
            db.Save();
        }
        using (var db = Open())
        {
            // The event is found for workspace "any", though none was set on it.
            Assert.Equal("a.txt", db.Events.GetEventsByWorkspace("any").Single().Path);
            Assert.Equal(3, db.Nodes.GetFirstByPath("a.txt", "w").Size);
            Assert.Equal("42", db.Settings.GetValue("SyncDstamp"));
            // A setting that was never written reads as null, not as an empty string.
            Assert.Null(db.Settings.GetValue("Missing"));
        }
    }

    [Fact]
    public void EventQueriesResetClearAndTruncate()
    {
        using var db = Open();
        Pending(db, "up", SyncDirection.Upload, true);
        Pending(db, "down", SyncDirection.Download);
        var upload = new ClientEventInfo { SyncDirection = SyncDirection.Upload, SyncStatus = SyncStatus.Pending, HighPriority = true };
        // Only pending high-priority uploads match, so "down" is left out.
        Assert.Equal("up", db.Events.GetByStatusAndDirection(upload).Single().Path);
        Assert.Single(db.Events.GetByStatusAndDirectionWithPrio(upload));
        // After Reset the high-priority query finds nothing, yet both events remain for
        // ClearEvents to return.
        db.Events.Reset();
        Assert.Empty(db.Events.GetByStatusAndDirectionWithPrio(upload));
        Assert.Equal(2, db.Events.ClearEvents().Count);
        Assert.Empty(db.Events.GetNewEvents("w", "l", null));
        Pending(db, "again", SyncDirection.Upload);
        // Truncate reports true and removes even the event added after the clear.
        Assert.True(db.Events.Truncate());
        Assert.Empty(db.Events.GetAll());
    }

    [Fact]
    public void FullSyncIsRequiredFromAThousandEvents()
    {
        using var db = Open();
        // 999 plain events give no full sync; the one pending event added below makes 1000, and
        // the reason "More than 1000 events" appears.
        for (int i = 0; i < 999; i++)
        {
            db.Events.Add(new Event { Path = "f" + i });
        }
        db.Save();
        Assert.False(db.Events.FullSyncRequired("w", "l", null).Item1);
        Pending(db, "last", SyncDirection.Upload);
        Assert.Equal(Tuple.Create(true, "More than 1000 events"), db.Events.FullSyncRequired("w", "l", null));
    }

    [Fact]
    public void CreateIfParentExistsFollowsPendingParents()
    {
        using var db = Open();
        // No event exists for "orphan", so no child event is made.
        Assert.Null(db.Events.CreateIfParentExists("orphan/a"));
        Pending(db, "d", SyncDirection.Download, true);
        // The backslash path comes back as "d/a", an Update that inherits the parent's download
        // direction and high priority.
        var ev = db.Events.CreateIfParentExists("d\\a");
        Assert.Equal(("d/a", "d", EventType.Update, "Download", true), (ev.Path, ev.Parent, ev.EventType, ev.SyncDirection, ev.IsHighPriority));
        // Asking again for "d/a" gives null once its event has been made.
        Assert.Null(db.Events.CreateIfParentExists("d/a"));
        Pending(db, "d/e", SyncDirection.Upload);
        // The direction comes from the direct parent "d/e", an upload, not from "d".
        Assert.Equal("Upload", db.Events.CreateIfParentExists("d/e/b").SyncDirection);
    }

    [Fact]
    public void NodeLookupsAndDeletes()
    {
        using var db = Open();
        // In SQL LIKE, _ matches any single character, so a pattern built from "d_" would also
        // match "dx"; the deletes below check that only d_ and the nodes under it go.
        foreach (var path in new[] { "d_", "d_/x", "dx" })
        {
            AddNode(db, path, NodeType.Directory);
        }
        AddNode(db, "d_/x/f", NodeType.File, "h", 5);
        AddNode(db, "dx/f", NodeType.File, "h", 5);
        db.Save();
        // Only direct children of d_ come back: d_/x, not the file below it.
        Assert.Equal("d_/x", db.Nodes.GetByParent("d_", "w").Single().Path);
        Assert.Equal("d_/x/f", db.Nodes.GetNewNodes("d_/x", null, "w").Single().Path);
        // Both files share hash "h"; size 6 matches neither, size 5 matches.
        Assert.Null(db.Nodes.GetByHashAndSize("h", 6, "w"));
        Assert.NotNull(db.Nodes.GetByHashAndSize("h", 5, "w"));
        db.Nodes.DeleteNode("d_/x/f", "w", NodeType.File);
        // Deleting a file removes only that node; ordinal sorting puts "d_" before "dx" whatever
        // the culture.
        Assert.Equal(new[] { "d_", "d_/x", "dx", "dx/f" }, db.Nodes.GetAll().Select(n => n.Path).ToList().OrderBy(p => p, StringComparer.Ordinal));
        db.Nodes.DeleteNode("d_", "w", NodeType.Directory);
        // Deleting directory d_ removes it and everything beneath it, and leaves dx with its file.
        Assert.Equal(new[] { "dx", "dx/f" }, db.Nodes.GetAll().Select(n => n.Path).ToList().OrderBy(p => p, StringComparer.Ordinal));
        Assert.True(db.Nodes.Truncate());
        Assert.Empty(db.Nodes.GetAll());
    }
}
