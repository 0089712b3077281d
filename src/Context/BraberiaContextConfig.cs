/*
 * Registers the SQLite ADO.NET and EF6 provider factories and provider services so that
 * ArchiveContext, which names this configuration in its attribute, can run on SQLite connections.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using SyncLib.Database;

namespace DB.Context
{
    public enum SqlConfigurationType
    {
        Client
    }

    public class BraberiaContextConfig : DbConfiguration
    {
        /// <summary>
        /// Client is the enum's only member and its default, so the registration runs unless
        /// another value is set. EF builds one configuration per app domain, so this must be set
        /// before the first context is used.
        /// </summary>
        public static SqlConfigurationType SqlType { get; set; }

        public BraberiaContextConfig()
        {
            if (SqlType == SqlConfigurationType.Client)
            {
                SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
                SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
                SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
                // The tables come from the schema script, so no initializer may try to create them.
                SetDatabaseInitializer<ClientArchiveContext>(null);
            }
        }
    }
}
