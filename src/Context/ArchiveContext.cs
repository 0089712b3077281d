/*
 * Gives Entity Framework 6 access to the archive's SQLite file through three tables: events, nodes
 * and settings. Each new context opens its own connection, runs the embedded Schema.sql script on
 * it and then hands the connection to DbContext. DbContext owns that connection, so disposing the
 * context closes it. Because the script runs every time a context is built, it has to succeed
 * against a database that already exists.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using SyncLib.Database;

namespace DB.Context
{
    public interface IArchiveContext : IDisposable
    {
        DbSet<Event> Events { get; }
        DbSet<Node> Nodes { get; }
        DbSet<Setting> Settings { get; }
        int SaveChanges();
    }

    [DbConfigurationType(typeof(BraberiaContextConfig))]
    public class ArchiveContext : DbContext, IArchiveContext
    {
        public ArchiveContext(SqliteInfo databaseInfo)
            : base(Open(databaseInfo), true)
        {
        }

        public DbSet<Event> Events { get; set; }
        public DbSet<Node> Nodes { get; set; }
        public DbSet<Setting> Settings { get; set; }

        private static SQLiteConnection Open(SqliteInfo databaseInfo)
        {
            var connection = new SQLiteConnection(databaseInfo.ConnectionString);
            connection.Open();
            // A missing Schema.sql resource yields a null stream, so constructing the reader
            // throws.
            using (var reader = new StreamReader(typeof(ArchiveContext).Assembly.GetManifestResourceStream("Schema.sql")))
            using (var command = new SQLiteCommand(reader.ReadToEnd(), connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Event>().HasKey(e => e.Id);
            // Nodes are keyed by Path alone, so a path can have only one row whatever its
            // WorkspaceName.
            modelBuilder.Entity<Node>().HasKey(n => n.Path);
            modelBuilder.Entity<Setting>().HasKey(s => s.Name);
        }
    }
}
