using SyncLib.Archive;
using Unity;

namespace SyncLib.Ioc
{
    /// <summary>
    /// The library's one Unity container, with the library's own client types registered.
    /// </summary>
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
