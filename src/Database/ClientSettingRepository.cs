/*
 * Supplies the client setting repository, which keeps all inherited setting behaviour and only
 * adds a typed ClientArchiveContext accessor over the base context.
 */
using DB.Context;

namespace SyncLib.Database
{
    public class ClientSettingRepository : SettingRepository
    {
        protected ClientArchiveContext Context
        {
            get
            {
                return _context as ClientArchiveContext;
            }
        }

        public ClientSettingRepository(ClientArchiveContext context)
            : base(context)
        {

        }
    }
}
