/*
 * Holds the process-wide Unity container for the client. Either InitDependencies or Init must run
 * before Get, because Get throws when no container is set. InitDependencies marks the
 * configuration as client, has SynclibContainer register the client dependencies, then adopts the
 * container SynclibContainer returns and adds the client archive, unit of work and replica
 * mappings to it.
 */
using System;
using DB.Context;
using SyncLib.Archive;
using SyncLib.Database;
using SyncLib.Replica;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SyncLib.Ioc
{
    public static class SyncClientContainer
    {
        private static object _syncroot = new object();
        private static IUnityContainer _container = null;

        /// <summary>
        /// Initialize Ioc container
        /// </summary>
        /// <param name="func"></param>
        public static void Init(Func<IUnityContainer> func)
        {
            // Replaces any container set earlier with the one the factory returns.
            _container = func();
        }


        public static void InitDependencies()
        {
            BraberiaContextConfig.SqlType = SqlConfigurationType.Client;

            // The SQL type was switched to Client on the line above, before these shared
            // registrations run.
            SynclibContainer.InitClientDependencies();

            _container = SynclibContainer.Get();


            _container.RegisterType<IArchiveContext, ClientArchiveContext>();
            // Both named registrations build a new unit of work on every resolve, each around a
            // ClientArchiveContext that Unity resolves for that call.
            _container.RegisterType<IArchiveUnitOfWork, ClientArchiveUnitOfWork>("archive",
                new TransientLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<ClientArchiveContext>())
            );

            _container.RegisterType<IArchiveUnitOfWork, ClientArchiveUnitOfWork>("base",
                new TransientLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<ClientArchiveContext>())
            );

            _container.RegisterType<IArchive, Archive.Archive>();
            _container.RegisterType<ILocalReplica, ClientLocalReplica>();
        }

        public static IUnityContainer Get()
        {
            // The lock creates nothing; it only checks again before throwing ArgumentNullException
            // when no container has been set.
            if (_container == null)
            {
                lock (_syncroot)
                {
                    if (_container == null)
                    {
                        throw new ArgumentNullException("_container", "Unity container not initialized");
                    }
                }
            }

            return _container;
        }
    }
}
