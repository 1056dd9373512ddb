using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common;

using Communication.Server.HTTP.Data;

using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;

using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Jobs;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Publisher;
using DRATAVEL.Security;
using DRATAVEL.SQL;

using Security.Context;

namespace DRATAVEL.Network
{
    /// <summary>
    /// The request core of the repository host. DRATAVELWebServer hands each HTTP request to it
    /// through its handler; it runs the task WebTaskFactory makes for the request, which also
    /// resolves the caller's ticket. It holds what the tasks share: the database, the local
    /// stream repository, the notifications, the job manager and the access control.
    /// </summary>
    public class DRATAVELWebDispatcher : IWebDispatcher, IDisposable
    {
        private readonly Lazy<DRATAVELDatabaseFactory> _database;
        private readonly Lazy<ILocalStreamRepository> _lsr;
        private readonly Lazy<NotificationManager> _notifications;
        private readonly Lazy<CUBE4453JobManager> _jobmanager;
        private readonly Lazy<IHostAccessControl> _access;
        private readonly Lazy<ICUBE4981PublisherService> _publisher;
        private readonly HashSet<string> _supervisornames = new HashSet<string>();
        private readonly List<ICubeRepositoryServer> _servers = new List<ICubeRepositoryServer>();

        // *****************************************************************************
        // ***     Constructor                                                       ***
        // *****************************************************************************
        #region Constructor

        public DRATAVELWebDispatcher()
        {
            _database = new Lazy<DRATAVELDatabaseFactory>(() => new DRATAVELDatabaseFactory(Configuration.ConnectionString));
            _lsr = new Lazy<ILocalStreamRepository>(() => new LocalStreamRepository(Configuration.LocalCacheDirectory));
            _notifications = new Lazy<NotificationManager>(() => new NotificationManager());
            _jobmanager = new Lazy<CUBE4453JobManager>(() => new CUBE4453JobManager(this));
            _access = new Lazy<IHostAccessControl>(() => new CubeHostAccessControl(SupervisorContext));
            _publisher = new Lazy<ICUBE4981PublisherService>(ValidatePublisher);
        }

        public DRATAVELWebDispatcher WithLocalCacheDirectory(string directory)
        {
            Configuration.LocalCacheDirectory = directory;
            return this;
        }

        public DRATAVELWebDispatcher WithConnectionString(string connectionstring)
        {
            Configuration.ConnectionString = connectionstring;
            return this;
        }

        public DRATAVELWebDispatcher WithRepositoryLocation(string location)
        {
            Configuration.RepositoryLocation = location;
            return this;
        }

        public DRATAVELWebDispatcher WithSecurity(ISecurityContext security)
        {
            Configuration.Certificate = security;
            return this;
        }

        public DRATAVELWebDispatcher WithWebServer(DRATAVELWebServer server)
        {
            Server = server;
            return this;
        }

        public override string ToString() => GetType().Name;

        #endregion

        // *****************************************************************************
        // ***     Properties                                                        ***
        // *****************************************************************************
        #region Properties

        public DRATAVELWebConfiguration Configuration { get; } = new DRATAVELWebConfiguration();

        public DRATAVELWebServer Server { get; private set; }

        public ISecurityContext Security => Configuration.Certificate;

        /// <summary>
        /// The common name of the repository credential (the configured RepositoryName, which the
        /// host checks against it); without one, the host name of the repository location.
        /// </summary>
        public string RepositoryName
            => Security?.CommonName ?? (Uri.TryCreate(Configuration.RepositoryLocation, UriKind.Absolute, out var uri) ? uri.Host : Configuration.RepositoryLocation);

        public string[] Services => Server?.RepositoryServices ?? new string[0];

        public IEnumerable<ICubeRepositoryServer> Servers
        {
            get
            {
                lock (_servers)
                {
                    return ((Server != null) ? new ICubeRepositoryServer[] { Server } : new ICubeRepositoryServer[0]).Concat(_servers).ToList();
                }
            }
        }

        public ILocalStreamRepository LSR => _lsr.Value;

        public INotificationManager Notifications => _notifications.Value;

        public CUBE4453JobManager JobManager => _jobmanager.Value;

        /// <summary>
        /// The publisher plug-in, present when the repository offers the "cube/people-4981"
        /// service.
        /// </summary>
        public ICUBE4981PublisherService Publisher => _publisher.Value;

        /// <summary>
        /// The call context of the host's own work, under the supervisor ticket.
        /// </summary>
        internal IFunctionCallContext SupervisorContext => new SupervisorFCC
        {
            Ticket = new SupervisorAuthorizationTicket(),
            DA = GetDatabaseAccessor(null),
            LSR = LSR,
            Notifications = Notifications,
            Dispatcher = this,
        };

        protected bool ShowCalls => ClassTrace.IsTraceEnabled(typeof(DRATAVELDispatcherCallsTraceFlag));

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELDispatcherVerboseTraceFlag));

        #endregion

        // *****************************************************************************
        // ***     Requests                                                          ***
        // *****************************************************************************
        #region Requests

        /// <summary>
        /// Starts the task of the request; a request no task is made for completes at once with
        /// the error, which EndRequest throws.
        /// </summary>
        public IAsyncResult BeginRequest(WebCallContext wc)
        {
            WebTask task;

            try
            {
                task = WebTaskFactory.Create(wc);
            }
            catch (Exception ex)
            {
                var failed = new TaskCompletionSource<object>(wc);
                failed.SetException(ex);
                wc.Callback?.Invoke(failed.Task);
                return failed.Task;
            }

            Trace(ShowCalls, $"M4265-13: CUBE dispatch [{task}] for {wc.Ticket?.UserName.Quote()} ...");

            return task.Begin();
        }

        /// <summary>
        /// Waits for the request and throws its error.
        /// </summary>
        public void EndRequest(IAsyncResult result) => WebTask.End(result);

        #endregion

        // *****************************************************************************
        // ***     Services                                                          ***
        // *****************************************************************************
        #region Services

        public IDbConnection GetConnection() => _database.Value.GetConnection();

        /// <summary>
        /// Without a ticket the accessor runs under the supervisor ticket.
        /// </summary>
        public IDRATAVELDA GetDatabaseAccessor(IAuthorizationTicket ticket = null)
            => new DRATAVELDatabaseAccessor(GetConnection, ticket ?? new SupervisorAuthorizationTicket(), _notifications.Value);

        /// <summary>
        /// Registers the host certificate and the storage, records location and owner, and starts
        /// the job manager.
        /// </summary>
        public void Initialize()
        {
            var fcc = SupervisorContext;

            var certstat = DRATAVELNodeInstaller.CertificateInstall(fcc, Security);
            DRATAVELNodeInstaller.StorageInstall(fcc);
            DRATAVELNodeInstaller.RepositoryLocationSet(fcc, Configuration.RepositoryLocation);
            DRATAVELNodeInstaller.RepositoryOwnerSet(fcc, certstat);

            JobManager.Start();

            Trace(Verbose, $"M4265-14: CUBE dispatcher for {Configuration.RepositoryLocation.Quote()} initialized.");
        }

        public void RegisterServer(ICubeRepositoryServer server)
        {
            lock (_servers)
            {
                _servers.Add(server);
            }
        }

        public void SetSupervisorAccess(IEnumerable<string> names)
        {
            lock (_supervisornames)
            {
                _supervisornames.UnionWith(names);
            }
        }

        /// <summary>
        /// Supervisors hold every permission; other users hold those the database grants them.
        /// </summary>
        public bool CheckAccess(IAuthorizationTicket ticket, PermissionLevel level, SignerReference sigref = null)
        {
            bool result;

            lock (_supervisornames)
            {
                result = ticket is SupervisorAuthorizationTicket || (ticket.IsAuthenticated && _supervisornames.Contains(ticket.UserName));
            }

            result = result || _access.Value.CheckAccess(ticket, level);

            Trace(ShowCalls, $"M4265-15: user {ticket.UserName.Quote()} access {level} was {(result ? "granted" : "rejected")}.");

            return result;
        }

        public bool InvalidateAccess(params string[] names) => _access.Value.InvalidateAccess(names);

        /// <summary>
        /// A client certificate of the CUBE.NET server is accepted as the web server accepts it.
        /// </summary>
        public bool CheckClientCertificate(X509Certificate2 cert)
            => Server?.CCM?.ValidateCertificate(new CertificateValidationParameters { Certificate = cert })?.Accepted == true;

        private ICUBE4981PublisherService ValidatePublisher()
        {
            ICUBE4981PublisherService result = null;

            // The publisher is the plug-in the object factory finds; without one there is none.
            if (Services.Contains("cube/people-4981") && ObjectFactory.TryCreateInstance(out result))
            {
                result.PublisherActor = Security;
                result.RepositoryURI = Configuration.RepositoryLocation;
                result.LocalCacheDirectory = Configuration.LocalCacheDirectory;
                // The collections sit beside the repository's tables in a server database; on VDB
                // they stay the shell's own (credential-protected) containers.
                if (!"VDB".Equals(_database.Value.Binding.Provider, StringComparison.OrdinalIgnoreCase))
                    result.ConnectionString = Configuration.ConnectionString;
            }

            return result;
        }

        #endregion

        // *****************************************************************************
        // ***     Diagnostics and disposal                                          ***
        // *****************************************************************************
        #region Diagnostics and disposal

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        public void Dispose()
        {
            if (_jobmanager.IsValueCreated)
            {
                _jobmanager.Value.Dispose();
            }

            if (_notifications.IsValueCreated)
            {
                _notifications.Value.Dispose();
            }

            if (_publisher.IsValueCreated && _publisher.Value is IDisposable publisher)
            {
                publisher.Dispose();
            }
        }

        #endregion
    }
}
