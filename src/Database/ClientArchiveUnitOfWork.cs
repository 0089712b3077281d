/*
 * Builds the client unit of work by replacing the base Events, Nodes and Settings repositories
 * with client versions that all share the given ClientArchiveContext.
 */
namespace SyncLib.Database
{
    public class ClientArchiveUnitOfWork : ArchiveUnitOfWork
    {
        public ClientArchiveUnitOfWork(ClientArchiveContext context)
            : base(context)
        {
            Events = new ClientEventRepository(context);
            Nodes = new ClientNodeRepository(context);
            Settings = new ClientSettingRepository(context);
        }
    }
}
