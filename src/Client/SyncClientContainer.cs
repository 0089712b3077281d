/*
 * Holds the one Unity container that client code resolves its services from. Either Init installs
 * a container built by a caller-supplied factory, or InitDependencies takes the shared container
 * after its client registrations and adds the archive mapping. One of them must run before Get,
 * which otherwise throws ArgumentNullException.
 */
namespace SyncLib.Client
{
    using System;

    using SyncLib.Archive;
    using SyncLib.Shared.Ioc;

    using Unity;

    public static class SyncClientContainer
    {
        private static object _syncroot = new object();

        private static IUnityContainer _container = null;

        public static event UnitySetup customSetup;

        public static void Init(Func<IUnityContainer> func)
        {
            _container = func.Invoke();
        }

        public static void InitDependencies()
        {
            SynclibContainer.InitClientDependencies();
            _container = SynclibContainer.Get();

            // Added after the shared client setup so that ClientLocalReplica can resolve IArchive
            // from this container.
            _container.RegisterType<IArchive, SyncLib.Archive.Archive>();
        }

        public static IUnityContainer Get()
        {
            if (_container == null)
            {
                lock (_syncroot)
                {
                    // Pattern verifies that container has not been initialized
                    if (_container == null)
                    {
                        throw new ArgumentNullException("_container", "Unity container not initialized");
                    }
                }
            }

            return _container;            
        }
    }

    public delegate IUnityContainer UnitySetup();
}
