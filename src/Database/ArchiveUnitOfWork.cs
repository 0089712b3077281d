/*
 * Wraps one ArchiveContext for the length of a single Archive.Use call. Repositories stage their
 * changes on the context, Save writes them, and Dispose ends the context together with its
 * connection.
 */
using DB.Context;
using System;

namespace SyncLib.Database
{
    public interface IArchiveUnitOfWork : IDisposable
    {
        EventRepository Events { get; }
        NodeRepository Nodes { get; }
        SettingRepository Settings { get; }
        void Save();
    }

    public class ArchiveUnitOfWork : IArchiveUnitOfWork
    {
        private readonly ArchiveContext _context;

        public ArchiveUnitOfWork(ArchiveContext context)
        {
            _context = context;
        }

        public EventRepository Events { get; protected set; }
        public NodeRepository Nodes { get; protected set; }
        public SettingRepository Settings { get; protected set; }

        public void Save()
        {
            // Change detection is off in the client context, so it runs here before each save.
            _context.ChangeTracker.DetectChanges();
            _context.SaveChanges();
        }

        public void Dispose()
        {
            // Disposing the context also closes the SQLite connection it owns, so queries that
            // have not been run yet can no longer run.
            _context.Dispose();
        }
    }
}
