/*
 * Hosts the DAV handler on an HTTP server bound to the loopback address and the configured default
 * port. The collection manager, file-system binding and handler are each created lazily on first
 * use, and they depend on one another in a chain: the handler needs the file system, which needs
 * the collection manager. A manager may be passed to the constructor or assigned through
 * Collections before anything reads it; otherwise a new DORLERIAWorkspace is created.
 * OnBeforeStart maps the root path to the handler, which triggers that chain.
 */
using System;
using System.Net;
using Communication.Server.HTTP;
using Communication.Interfaces;
using Security.Context;
using DORLERIA.Configuration;
using DORLERIA.Collections.Data;
using DORLERIA.Collections;
using DORLERIA.Interfaces;
using DORLERIA.Extensions;
using DORLERIA.Security;

namespace DORLERIA.Web.DAV
{
    public class AONDAVWebServer : HttpServerMif
    {
        private readonly Lazy<AONDAVHandler> _handler;
        private readonly Lazy<ICollectionManager> _collectionmanager;
        private readonly Lazy<IDAVFileSystemBinding2> _filesystem;
        /// <summary>
        /// Holds the manager supplied by the constructor or the setter. It is read once, when
        /// _collectionmanager is first evaluated.
        /// </summary>
        private ICollectionManager _givencollectionmanager;

        public ICertificateManager Certificates
            => Collections.Certificates;

        public string CollectionPath { get; }

        public ICollectionManager Collections
        {
            get => _collectionmanager.Value;
            set => SetCollectionManager(value);
        }

        public ISecurityContext DefaultSecurity
            => Collections.DefaultSecurity;

        protected bool EnableBuiltInUserInterface { get; set; }

        public IDAVFileSystemBinding2 FileSystem
            => _filesystem.Value;

        protected AONDAVHandler Handler
            => _handler.Value;

        public IAONProtectionService Protection
            => Collections.Protection;

        protected IDAVActionSelector Selector { get; }

        /// <summary>
        /// Casts Collections, so it throws InvalidCastException when a supplied manager is not a
        /// DORLERIAWorkspace.
        /// </summary>
        public DORLERIAWorkspace Workspace
            => (DORLERIAWorkspace)Collections;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="path"></param>
        public AONDAVWebServer(ICollectionManager manager = null, string path = null)
        {
            Label = "AONDAVWebServer";
            Address = IPAddress.Loopback;
            Port = DORLERIAConfiguration.ApplicationDefaultPort;
            CollectionPath = path;

            _givencollectionmanager = manager;
            // Lazy, so that a manager assigned through Collections after construction still takes
            // effect, as long as nothing has read Collections yet.
            _collectionmanager = new Lazy<ICollectionManager>(ValidateCollectionManager);
            Selector = new AONDAVActionSelector();
            
            ResponseFormatter = new AONDAVResponseFormatter();

            _handler = new Lazy<AONDAVHandler>(ValidateHandler);
            _filesystem = new Lazy<IDAVFileSystemBinding2>(ValidateFileSystem);
            UseContext5262 = true;
        }

        protected virtual ICollectionManager CreateCollectionManager()
            => new DORLERIAWorkspace();

        protected virtual ICollectionManager ValidateCollectionManager()
        {
            var result = _givencollectionmanager ?? CreateCollectionManager();

            Trace(Verbose, $"U4504-23: using collection-manager [{result}].");

            return result;
        }

        protected virtual IDAVFileSystemBinding2 ValidateFileSystem()
        {
            return new DAVWebCMB(Collections, CollectionPath);
        }

        /// <summary>
        /// Builds the handler and binds it to the selector and the file system; reading FileSystem
        /// here creates the collection manager if it does not yet exist.
        /// </summary>
        protected virtual AONDAVHandler ValidateHandler()
        {
            var result = new AONDAVHandler();

            result.Selector = Selector;
            result.NamespaceBinding = FileSystem;

            // EnableBuiltInUserInterface must be set before Handler is first read, because this
            // method runs only once; the mount call blocks until it completes.
            if (EnableBuiltInUserInterface)
            {
                Trace(true, "U4645-01: mounting built-in user-interface ...");

                Collections.Mount("dorleria:builtin:user-interface", new CollectionMountParameters
                {
                    MountPath = DORLERIAConfiguration.BasicUIVirtualPath,
                    IsHidden = true
                }).Wait();
            }

            return result;
        }

        protected override void OnBeforeStart()
        {
            // Reading Handler here forces creation of the manager, the file system and the handler
            // before the base start logic runs.
            AddHandlerMapping("/", Handler);

            base.OnBeforeStart();
        }

        private void SetCollectionManager(ICollectionManager value)
        {
            // Once the lazy manager has been created, a new value could no longer take effect, so
            // the assignment throws instead.
            if (_collectionmanager.IsValueCreated) throw new InvalidOperationException("E4504-22: collection-manager was already created.");

            _givencollectionmanager = value;
        }
    }
}
