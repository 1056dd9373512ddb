/*
 * Serves repository services for a remote repository by building driver objects against a selected
 * endpoint and caching them per user and driver class. GetRepositoryService finds or creates a
 * DriverEntry keyed by user name and driver class name. It then asks that entry's driver, as an
 * IServiceProvider, for the requested service. Both the driver object and the endpoint selector
 * are lazy, so endpoint selection and driver construction happen on first use. The driver cache is
 * guarded by a lock, and Clear empties it so that later requests build fresh drivers.
 */
using DORLERIA.Repositories.Abstract;
using DORLERIA.Exceptions;
using DORLERIA.Publications;
using DORLERIA.Repositories.Data;
using Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORLERIA.Repositories
{
    using global::Security.Context;


    /// <summary>
    /// Defines a repository instance with a particular configuration.
    /// </summary>
    internal class RemoteRepositoryEntry : RepositoryEntry
    {
        #region Constructors

        /// <summary>
        /// Endpoint URIs are added before the selector is set up, and the selector is only built on
        /// its first access.
        /// </summary>
        public RemoteRepositoryEntry(RepositoryManager manager, String uri, String[] epuris) : base(manager, uri)
        {
            _drivercache = new Dictionary<String, DriverEntry>();
            AddLocations(epuris);
            InvalidateSelector();
        }
        #endregion

        #region Properties

        public override Boolean IsConnected => base.IsConnected;

        private RepositorySelector Selector => _selector.Value;

        public override String SelectedLocation => GetSelectedLocation();
        #endregion

        #region Methods

        private void InvalidateSelector()
        {
            _selector = new Lazy<RepositorySelector>(() => new RepositorySelector(this));
        }

        private String GetSelectedLocation()
        {
            // A missing endpoint becomes a RepositoryNotFoundException here, so driver creation
            // never receives a null location.
            return Selector.SelectedLocation ?? throw new RepositoryNotFoundException("E5165-04: repository " + Location.Quote() + " no service endpoint found.");
        }

        public override void GetRepositoryService<T>(out T result, IRepositoryAccessContext rac)
        {
            var dentry = GetDriverEntry(rac?.Security, typeof(T));
            var provider = (IServiceProvider)dentry.Instance;
            result = provider.GetService<T>();
            Trace(Verbose, LogSeverity.Information, "M4913-03: DORLERIA repository " + Location.Quote() + " " + typeof(T).Name + " -> [" + result + "]");
        }

        private DriverEntry GetDriverEntry(ISecurityContext security , Type servicetype)
        {
            var username = security?.UserName ?? "anonymous";
            // When the security context is null the user name is "anonymous". Service types other
            // than the notification and locking interfaces all map to the same driver class, so
            // they share one cached driver per user.
            var key = new String[] { username, RepositoryDriverFactory.GetDriverClassName(servicetype) }.ToSeparatorList("|");
            DriverEntry driver;

            // The lock only covers the lookup and insert. The driver object itself is built later,
            // outside the lock, when Instance is first read.
            lock (_drivercache)
            {
                if (!_drivercache.TryGetValue(key , out driver))
                {
                    driver = new DriverEntry(this, servicetype , security);
                    _drivercache.Add(key, driver);
                }
            }

            return driver;
        }

        public override async Task<RepositorySessionStatus> GetStatus(ISecurityContext security , params String[] actions)
        {
            this.GetRepositoryService(out IRepositoryStatusInquiry inquiry , security);
            var result = await inquiry.GetStatus(actions);
            return result;
        }

        public override void Clear()
        {
            lock (_drivercache)
            {
                _drivercache.Clear();
            }
        }
        #endregion

        private class DriverEntry
        {
            #region Constructors

            public DriverEntry(RemoteRepositoryEntry parent, Type type , ISecurityContext security)
            {
                DriverType = type;
                Security = security;
                Parent = parent;
                // Lazy with a factory runs the factory once, even under concurrent first access.
                // If the factory throws, the exception is kept and rethrown on each later access
                // until Clear drops this entry.
                _instance = new Lazy<Object>(ValidateInstance);
            }
            #endregion

            #region Properties

            public Type DriverType { get; }

            public Object Instance => _instance.Value;
            private RemoteRepositoryEntry Parent { get; }
            public ISecurityContext Security { get; }
            #endregion

            #region Methods

            private Object ValidateInstance()
            {
                var argument = new RepositoryDriverParameters();
                // Reading SelectedLocation may trigger endpoint selection and throws if no
                // endpoint exists.
                argument.Location = Parent.SelectedLocation;
                argument.Security = Security;
                var instance = RepositoryDriverFactory.CreateDriverObject(DriverType, argument);
                return instance;
            }
            #endregion

            private readonly Lazy<Object> _instance;
        }

        private readonly Dictionary<String, DriverEntry> _drivercache;
        private Lazy<RepositorySelector> _selector;
    }
}
