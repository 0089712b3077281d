/*
 * Configures the Entity Framework context for the client's SQLite archive. It maps the Event, Node
 * and Setting entities to the tables "Event", "Nodes" and "Settings" with explicit column names,
 * and turns off automatic change detection and validation on save. The three setup methods run
 * from OnModelCreating before the base model setup runs. ClientArchiveUnitOfWork hands one
 * instance of this context to all three client repositories.
 */
using DB.Context;
using System.Data.Entity;

namespace SyncLib.Database
{
    public class ClientArchiveContext : ArchiveContext
    {
        public ClientArchiveContext(SqliteInfo databaseInfo)
            : base(databaseInfo)
        {
            // With automatic change detection off, SaveChanges does not pick up edits to entities
            // that are already tracked unless DetectChanges runs or the entry state is set by
            // hand. The raw SQL commands in the repositories go around the change tracker either
            // way.
            Configuration.AutoDetectChangesEnabled = false;
            // Entity validation is skipped on save, so bad values show up as SQLite errors rather
            // than as EF validation errors.
            Configuration.ValidateOnSaveEnabled = false;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            SetupEvent(modelBuilder);
            SetupNode(modelBuilder);
            SetupSetting(modelBuilder);

            // The base configuration runs after the client mappings.
            base.OnModelCreating(modelBuilder);
        }

        private void SetupEvent(DbModelBuilder modelBuilder)
        {
            // The raw UPDATE and DELETE statements in ClientEventRepository name this table
            // directly, so renaming it here means changing them too.
            modelBuilder.Entity<Event>().ToTable("Event");

            modelBuilder.Entity<Event>().Property(e => e.Path).HasColumnName("Path");
            modelBuilder.Entity<Event>().Property(e => e.NodeType).HasColumnName("NodeType");
            modelBuilder.Entity<Event>().Property(e => e.EventType).HasColumnName("EventType");
            modelBuilder.Entity<Event>().Property(e => e.Parent).HasColumnName("Parent");
            modelBuilder.Entity<Event>().Property(e => e.HighPriority).HasColumnName("HighPriority");
            modelBuilder.Entity<Event>().Property(e => e.SyncStatus).HasColumnName("SyncStatus");
            modelBuilder.Entity<Event>().Property(e => e.SyncDirection).HasColumnName("SyncDirection");
            modelBuilder.Entity<Event>().Property(e => e.SyncType).HasColumnName("SyncType");

            // These three Event properties are not mapped. They are never read from or written to
            // the Event table, and EF cannot turn a LINQ filter on them into SQL.
            modelBuilder.Entity<Event>().Ignore(e => e.WorkspaceName);
            modelBuilder.Entity<Event>().Ignore(e => e.LocationId);
            modelBuilder.Entity<Event>().Ignore(e => e.IsHighPriority);
        }

        private void SetupNode(DbModelBuilder modelBuilder)
        {
            // The raw DELETE statements in ClientNodeRepository also name the plural table
            // "Nodes".
            modelBuilder.Entity<Node>().ToTable("Nodes");

            modelBuilder.Entity<Node>().Property(n => n.WorkspaceName).HasColumnName("Workspacename");
            modelBuilder.Entity<Node>().Property(n => n.Path).HasColumnName("Path");
            modelBuilder.Entity<Node>().Property(n => n.Hash).HasColumnName("Hash");
            modelBuilder.Entity<Node>().Property(n => n.Mtime).HasColumnName("Mtime");
            modelBuilder.Entity<Node>().Property(n => n.Ctime).HasColumnName("Ctime");
            modelBuilder.Entity<Node>().Property(n => n.Hidden).HasColumnName("Hidden");
            modelBuilder.Entity<Node>().Property(n => n.Size).HasColumnName("Size");
            modelBuilder.Entity<Node>().Property(n => n.Type).HasColumnName("Type");
            modelBuilder.Entity<Node>().Property(n => n.ReadOnly).HasColumnName("ReadOnly");
            modelBuilder.Entity<Node>().Property(n => n.Parent).HasColumnName("Parent");
        }

        private void SetupSetting(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Setting>().ToTable("Settings");

            modelBuilder.Entity<Setting>().Property(s => s.Name).HasColumnName("Name");
            modelBuilder.Entity<Setting>().Property(s => s.Value).HasColumnName("Value");
        }
    }
}
