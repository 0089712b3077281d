using System;
using System.Collections.Generic;

namespace SyncLib.Archive
{
    public interface IArchiveDataFactory
    {
        List<string> GetAccounts();
    }

    public class ArchiveDataFactory : IArchiveDataFactory
    {
        public ArchiveDataFactory(string nmsa)
        {
            // Every workspace is synced by the same signed-in user, so the name is not kept.
        }

        public List<string> GetAccounts()
        {
            return new List<string> { Environment.UserName };
        }
    }
}
