/*
 * Holds the process-wide Unity container. InitClientDependencies replaces any earlier container
 * with a new one that maps the file-system and account-list interfaces, and Get returns null until
 * it has been called.
 */
using SyncLib.Archive;
using Unity;

namespace SyncLib.Ioc
{
    public static class SynclibContainer
    {
        private static IUnityContainer _container;

        public static void InitClientDependencies()
        {
            _container = new UnityContainer();
            _container.RegisterType<IFileSystemActions, FileSystemActions>();
            _container.RegisterType<IArchiveDataFactory, ArchiveDataFactory>();
        }

        public static IUnityContainer Get()
        {
            return _container;
        }
    }
}
