/*
 * Runs one consensus node on the network as an event-driven state machine. Start moves it through
 * a fixed chain of setup states. In order, it fetches the contingent manifest, opens the database
 * and derives the node address from its key, loads, connects to the manifest endpoints, looks up
 * the published service, publishes its own, and then starts injection. Each step runs when its
 * state is entered and reports back by queueing an event, whose handler picks the next state; any
 * error moves the node to Failed, and adapter ticks retry the failed step after 30 seconds.
 * Incoming messages arrive through Transact. Consensus traffic goes to the base class, responses
 * are matched to pending requests or resolver replies, and relay requests run on worker tasks by
 * message kind. Their results are sent back through SendToNetwork. Most services are created
 * lazily on first use, and several of them need the database and address that setup provides.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using Common;
using Common.Logging;
using Common.Stateful;
using BRIVOTEC.Contingent;
using BRIVOTEC.Converters;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Consensus.Replication;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Storage;
using BRIVOTEC.Storage.Abstract;
using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.SQL.Abstract;
using DRATAVEL.Security;
using Security;
using Security.Context;

using StatefulBase      = Common.Stateful.StatefulObject.StateBase;
using MessageKind       = BRIVOTEC.Network.MessageKind;
using StatefulEvent     = Common.Stateful.StatefulObject.EventBase;
using ServiceResolverElement   = BRIVOTEC.Network.Logical.Data.ServiceResolverElement;

namespace BRIVOTEC.Consensus
{
    /// <summary>
    /// Represents a CUBE 3924 consensus network node
    /// </summary>
    ///
    /// <threadsafety static="true" instance="false"/>
    
    public class NetworkConsensusNode: ConsensusNode, INetworkNodeOptions, ICubeRepositoryDispatcher, INetworkManagementNode
    {
        /// <summary>
        /// The default service update refresh interval in seconds
        /// </summary>

        public const double ServiceRefreshInterval = 60; // Seconds

        /// <summary>
        /// The static constructor runs before the first instance is created, so the consensus
        /// message types are registered once per process before any node can receive messages.
        /// </summary>
        static NetworkConsensusNode()
        {
            ConsensusCommonSetup.RegisterMessageTypes();
        }

        /// <summary>
        /// Creates a new <c>NetworkConsensusNode</c> instance
        /// </summary>
        ///
        /// <param name="adapter">
        /// The network adapter to be used
        /// </param>
        /// 
        /// <param name="networkname">
        /// The name of the network
        /// </param>
        /// 
        /// <param name="database">
        /// The database connection string
        /// </param>
        /// 
        /// <param name="contingent">
        /// The logical name of the contingent
        /// </param>

        public NetworkConsensusNode(INetworkAdapter adapter, string networkname, string database, string contingent, string localdirectory = null)
        {
            // The adapter, database string, contingent and network name must not be null, while
            // localdirectory may be null; without a local directory, LSR access throws
            // NotSupportedException when first used.
            this.Adapter         = adapter     ?? throw new ArgumentNullException(nameof(adapter));
            this.ConnectionString = database   ?? throw new ArgumentNullException(nameof(database));
            // The contingent name is stored lower-cased, so the key container file name and the
            // manifest and service lookups all see the lower-case form.
            this.ContingentName  = contingent?.ToLower() ?? throw new ArgumentNullException(nameof(contingent)); ;
            this.LocalDirectory  = localdirectory;

            this.Requests        = new (this);
            this.CCM             = new ContingentClientCertificateStore();
            this.NetworkName     = networkname     ?? throw new ArgumentNullException(nameof(networkname));
            this.Notifications   = new (this);
            this.RetentionManager= new ();
            this.ManifestManager = new ();

            // Each Lazy defers creation to the first Value access and then caches the result.
            // Because these factories use the default thread-safe mode, a factory that throws also
            // caches its exception, so later accesses rethrow it. Storage and replication read
            // Address and the database, so they must not be touched before DatabaseSetup has run.
            this._lsr                 = new (this.ValidateLSR);
            this._storage             = new (this.CreateStorage);
            this._instancekeypair     = new (this.ValidateInstanceKeyPair);
            this._replicationserivce  = new (this.CreateReplicationService);
            this._authenticationmanager = new (this.CreateAuthenticationManager);
            this._sessionmanager      = new (this.ValidateSessionManager);
            this._controlhandler      = new (this.ValidateControlHandler);
            this._pps                 = new (() => new PfxProtectionService());
            this._appsec              = new (this.ValidateApplicationSecurity);
            this._accesscontrol       = new (this.ValidateAccessControl);

            // Each event type maps to one Process method, and that method checks the current state
            // before changing it; events that arrive in the wrong state are reported as unhandled.
            this.AddHandler<StartEvent>(this.ProcessStart);
            this.AddHandler<DatabaseSetupEvent>(this.ProcessDatabaseSetup);
            this.AddHandler<DatabaseConnectedEvent>(this.ProcessDatabaseConnected);
            this.AddHandler<ContingentConnectedEvent>(this.ProcessContingentConnected);
            this.AddHandler<ServiceLookupResultEvent>(this.ProcessServiceLookupResult);
            this.AddHandler<ServiceLookupUnsuccessfulEvent>(this.ProcessServiceLookupUnsuccessful);
            this.AddHandler<ServicePublishResultEvent>(this.ProcessServicePublishResult);
            this.AddHandler<ManifestEvent>(this.ProcessManifest);
            this.AddHandler<ErrorEvent>(this.ProcessError);
            this.AddHandler<TickEvent>(this.ProcessTick);
        }

        /// <summary>
        /// These marker states carry no data; OnEnterState tests their type to decide which setup
        /// step to start.
        /// </summary>
        private class SetupManifest: ConsensusNode.Setup {}
        private class SetupDatabase: ConsensusNode.Setup {}
        private class SetupContingentConnect: ConsensusNode.Setup {}
        private class SetupContingentLookup: ConsensusNode.Setup {}
        private class SetupPublish: ConsensusNode.Setup {}
        private class SetupConnect: ConsensusNode.Setup {}

        #region State -- Failed

        /// <summary>
        /// Failed keeps the state it replaced and the UTC time it was entered, so ProcessTick can
        /// go back to Previous after 30 seconds; re-entering that state runs its OnEnterState step
        /// again, which is how a failed step is retried.
        /// </summary>
        private class Failed: StatefulBase
        {
            public Exception   Error   {get;}
            public StatefulBase Previous {get;}
            public DateTime TimeEntered {get;}
            public Failed(StatefulBase state, Exception error)
            {
                this.Error   = error;
                this.Previous= state;
                this.TimeEntered = DateTime.UtcNow;
            }
        }

        #endregion State -- Failed

        #region Manifest Management

        /// <summary>
        /// This event carries the manifest from the asynchronous cache lookup back onto the event
        /// queue, so the manifest is installed by the event handler and not by the awaiting method.
        /// </summary>
        private class ManifestEvent: StatefulEvent
        {
            public IContingentManifest Manifest {get;}
            public ManifestEvent(IContingentManifest manifest)
            {
                this.Manifest = manifest;
            }
        }

        #endregion Manifest Management

        #region Database Management

        /// <summary>
        /// DatabaseSetupEvent is queued when SetupDatabase is entered, so opening the database runs
        /// as an event handler where its errors become ErrorEvents; DatabaseConnectedEvent then
        /// moves the node on to Loading.
        /// </summary>
        private class DatabaseSetupEvent    : StatefulEvent {}
        private class DatabaseConnectedEvent: StatefulEvent {}

        #endregion

        #region Service Management

        /// <summary>
        /// Queued by AdapterConnect after the manifest endpoints have connected; it moves
        /// SetupContingentConnect on to SetupContingentLookup.
        /// </summary>
        private class ContingentConnectedEvent: StatefulEvent
        {
            public ContingentConnectedEvent()
            {
            }
        }

        #region Service Lookup Result Event

        /// <summary>
        /// Endpoints comes straight from a successful resolver lookup, and
        /// ProcessServiceLookupResult binds and registers each entry.
        /// </summary>
        private class ServiceLookupResultEvent: StatefulEvent
        {
            public List<ServiceEndpointDescriptor> Endpoints {get;}
            public ServiceLookupResultEvent(List<ServiceEndpointDescriptor> endpoints)
            {
                this.Endpoints = endpoints;
            }
        }

        /// <summary>
        /// Queued for any lookup status other than Successful; while the node is in
        /// SetupContingentLookup it still moves on to publishing.
        /// </summary>
        private class ServiceLookupUnsuccessfulEvent: StatefulEvent {}

        #endregion

        #region ServicePublishResultEvent

        /// <summary>
        /// Carries either a resolver reply (SRE set) or a local failure (Error set), and never
        /// both.
        /// </summary>
        private class ServicePublishResultEvent: StatefulEvent
        {
            public ServiceResolverElement SRE {get;}
            public bool         Successful {get;}
            public Exception         Error {get;}

            /// <summary>
            /// The resolver reply must not be null, because its status is read here; Error stays
            /// null on this path.
            /// </summary>
            public ServicePublishResultEvent(ServiceResolverElement sre)
            {
                this.SRE        = sre;
                // Successful is true only for a Successful status; the exception constructor leaves
                // it false.
                this.Successful = SRE.StatusCode == ServiceResolverStatusCode.Successful;
            }

            /// <summary>
            /// Used when building or sending the publish request throws; SRE stays null and
            /// Successful stays false.
            /// </summary>
            public ServicePublishResultEvent(Exception ex)
            {
                this.Error = ex;
            }
        }

        #endregion ServicePublishResultEvent

        #endregion Service Management

        #region TickEvent

        private class TickEvent: StatefulEvent
        {
            public TickEvent()
            {
            }
        }

        /// <summary>
        /// Ticks arrive on every adapter tick, so they are kept out of event display to avoid
        /// flooding the trace.
        /// </summary>
        protected override bool ShouldShowEvent(object e) => !(e is TickEvent);

        /// <summary>
        /// Signature for the asynchronous manifest and retention handlers that
        /// ReceiveFunctionalRequestAsync awaits.
        /// </summary>
        public delegate Task MessageHandler(IFunctionCallContext fcc, RelayMessage m);

        #endregion TickEvent

        #region Tracing

        /// <summary>
        /// The flags are read on each access, so turning a trace class on or off takes effect
        /// without recreating the node.
        /// </summary>
        protected virtual bool ShowSetup        => ClassTrace.IsTraceEnabled(typeof(ConsensusNodeSetupTraceFlag));
        protected virtual bool ShowContingent   => ClassTrace.IsTraceEnabled(typeof(ConsensusNodeContingentTraceFlag));
        protected virtual bool ShowAccessControl=> ClassTrace.IsTraceEnabled(typeof(ConsensusNodeAccessControlTraceFlag));

        #endregion Tracing

        /// <summary>
        /// The instance key comes from the key container file and feeds address computation in
        /// DatabaseSetup.
        /// </summary>
        private readonly Lazy<CubeNetPublicKeyInfo>     _instancekeypair;
        private readonly Lazy<ReplicationService>       _replicationserivce;
        private readonly Lazy<AuthenticationHost>       _authenticationmanager;
        private readonly Lazy<ContingentControlHandler> _controlhandler;
        private readonly Lazy<CubeHostAccessControl>     _accesscontrol;
        private readonly Lazy<HostSessionManager>       _sessionmanager;
        private readonly Lazy<ILocalStreamRepository>   _lsr;
        /// <summary>
        /// The storage service is built with the Address current at first access, so it must first
        /// be used after DatabaseSetup.
        /// </summary>
        private readonly Lazy<IStorageService>          _storage;
        private readonly Lazy<PfxProtectionService>     _pps;
        private readonly Lazy<ISecurityContext>         _appsec;
        
        /// <summary>
        /// Null until ProcessManifest installs a manifest while in SetupManifest.
        /// </summary>
        private IContingentManifest     _manifest;
        /// <summary>
        /// Null until DatabaseOpen runs; Database and ConnectionFactory depend on it.
        /// </summary>
        private IBRIVOTECDA             _databaseaccessor;
        /// <summary>
        /// Null until DatabaseSetup has registered the node in the database.
        /// </summary>
        private NetworkAddress          _address;
        /// <summary>
        /// Records whether OnAdapterTick is attached, so AdapterTickControl adds or removes the
        /// handler at most once.
        /// </summary>
        private bool                    _ticksubsribed;

        public         IHostAccessControl AccessControl => this._accesscontrol.Value;
        public override INetworkAdapter   Adapter       {get;}
        public override NetworkAddress    Address       => this._address;
        public          ISecurityContext  ApplicationSecurity => this._appsec.Value;
        private         PfxProtectionService AppSec     => this._pps.Value;
        internal        AuthenticationHost Authentication=> this._authenticationmanager.Value;
        public          string            ConnectionString {get;}
        /// <summary>
        /// The cast requires the database accessor to implement IDatabaseConnectionSource, and it
        /// can only succeed after DatabaseOpen has set the accessor.
        /// </summary>
        internal        Func<IDbConnection> ConnectionFactory => ((IDatabaseConnectionSource) this.Database).ConnectionFactory;
        public override string            ContingentName {get;}
        internal        ContingentControlHandler Control => this._controlhandler.Value;
        public override IBRIVOTECDA         Database      => this._databaseaccessor;
        protected       int           DatabaseNodeID {get; private set;}
        internal override CubeNetPublicKeyInfo InstanceKeyPair => this._instancekeypair.Value;
        public          bool              IsServicePublished {get; private set;}
        /// <summary>
        /// For example, contingent "alpha" on network "net1" gives "alpha_net1.pfx"; the instance
        /// key and the application credential both read this same container.
        /// </summary>
        private         string             KeyContainerFileName => ContingentName + "_" + NetworkName + ".pfx";
        public          string            LocalDirectory {get;}
        protected       ILocalStreamRepository LSR      => this._lsr.Value;
        public override IContingentManifest Manifest => this._manifest;
        private HostManifestManager ManifestManager {get;}
        public override string            NetworkName   {get;}
        /// <summary>
        /// The security provider is looked up from the adapter on every access, so the adapter must
        /// also implement IServiceProvider.
        /// </summary>
        public override ISecurityProvider NetworkSecurity => ((IServiceProvider) this.Adapter).GetService<ISecurityProvider>();
        protected override ContingentNotificationMapper Notifications {get;}
        internal        IReplicationService Replication => this._replicationserivce.Value;
        internal        RequestMonitor    Requests      {get;}
        private         HostRetentionManager RetentionManager {get;}
        /// <summary>
        /// These two timestamps gate periodic lookups in TriggerServiceLookup: the first is the
        /// stamp on the last lookup request, the second the stamp on the last lookup response.
        /// </summary>
        protected       DateTime          ServiceLookupRequestPending {get; private set;}
        protected       DateTime          ServiceLookupResultReceived {get; private set;}
        internal HostSessionManager SessionManager => this._sessionmanager.Value;
        protected       IStorageService   Storage       => this._storage.Value;
        public          IClientCertificateManager CCM {get;}

        /// <summary>
        /// For example, an address on network "main" gives the label "CUTY_main"; it needs Address,
        /// so it is usable only after DatabaseSetup.
        /// </summary>
        string INetworkManagementNode.Label => "CUTY_" + this.Address.NetworkName;
        // See <see cref="ICubeRepositoryDispatcher.Security"/>.
        ISecurityContext ICubeRepositoryDispatcher.Security => this.ApplicationSecurity;
        // See <see cref="ICubeRepositoryDispatcher.Servers"/>.
        IEnumerable<ICubeRepositoryServer> ICubeRepositoryDispatcher.Servers => Enumerable.Empty<ICubeRepositoryServer>();
        // See <see cref="ICubeRepositoryDispatcher.Services"/>.
        string[] ICubeRepositoryDispatcher.Services => new string[0];
        // See <see cref="ICubeRepositoryDispatcher.RepositoryName"/>.
        string ICubeRepositoryDispatcher.RepositoryName => "R5205-05:TODO:RepositoryName";
        // See <see cref="ICubeRepositoryDispatcher.CheckAccess"/>.
        bool ICubeRepositoryDispatcher.CheckAccess(DRATAVEL.Security.IAuthorizationTicket ticket, DRATAVEL.Data.PermissionLevel level, SignerReference sigref)
        {
            // Granted checks are logged at Debug and rejected ones at Warning, and only when
            // access control tracing is on.
            bool result = this.AccessControl.CheckAccess(ticket, level);
            this.Trace(this.ShowAccessControl, result ? LogSeverity.Debug : LogSeverity.Warning,
                "R5205-05: user "+ticket.UserName.Quote()+" access "+level.ToString().Quote()+" was "+(result ? "granted" : "rejected")+".");
            return result;
        }
        // See <see cref="ICubeRepositoryDispatcher.InvalidateAccess"/>.
        bool ICubeRepositoryDispatcher.InvalidateAccess(params string[] names)
        {
            // Passes the names straight to the host access control and returns its result.
            return this.AccessControl.InvalidateAccess(names);
        }

        #region Lazy Initialization

        /// <summary>
        /// Needs a non-empty LocalDirectory that exists on disk, otherwise it throws
        /// NotSupportedException. CreateCallContext reads LSR, so a node without a usable directory
        /// cannot build call contexts, and the cached exception repeats on every later attempt.
        /// </summary>
        private ILocalStreamRepository ValidateLSR()
        {
            if (string.IsNullOrEmpty(this.LocalDirectory))
                throw new NotSupportedException("E4751-14: CUBE node LSR not supported.");

            if (!Directory.Exists(this.LocalDirectory))
                throw new NotSupportedException("E4751-15: CUBE node LSR directory not found.");

            ILocalStreamRepository result = new LocalStreamRepository(this.LocalDirectory);
            this.Trace(this.Verbose, "M4751-16: CUBE node "+this.NetworkName.Quote()+" using LSR "+this.LocalDirectory.Quote()+".");

            return result;
        }

        /// <summary>
        /// The authentication host gets this node so it can look up and issue tickets for it.
        /// </summary>
        private AuthenticationHost CreateAuthenticationManager()
        {
            return new AuthenticationHost(this);
        }

        private HostSessionManager ValidateSessionManager()
        {
            return new HostSessionManager(this);
        }

        private ContingentControlHandler ValidateControlHandler()
        {
            return new ContingentControlHandler(this);
        }

        /// <summary>
        /// Asks the network security provider for the key in the container file, with the network
        /// name as user name and the contingent as organization unit; the resulting key identifier
        /// later determines the node address.
        /// </summary>
        private CubeNetPublicKeyInfo ValidateInstanceKeyPair()
        {
            string filename = this.KeyContainerFileName;
            CubeNetPublicKeyInfo key = this.NetworkSecurity.CreatePublicKey(filename, new CubeCredentialParameters
            {
                UserName         = this.NetworkName,
                OrganizationUnit = this.ContingentName
            });

            this.Trace(this.Verbose, "U4068-02: using key "+DigestFormatter.To20String(key.KeyIdentifier)+" format "+key.Format.ToString()+" from "+(filename+"/"+this.NetworkSecurity.SecurityDirectory).Quote()+":",
                key.ToDebugString(), key.KeyCertificate.Subject);

            return key;
        }

        /// <summary>
        /// Opens the same container file from the security directory as an application credential;
        /// the debug assertion requires it to hold a private key, which certificate installation in
        /// SetupStorage relies on.
        /// </summary>
        private ISecurityContext ValidateApplicationSecurity()
        {
            string filename = Path.Combine(this.NetworkSecurity.SecurityDirectory, this.KeyContainerFileName);
            ISecurityContext result = this.AppSec.OpenCredential(new CredentialParameters
            {
                FileName = filename,
                Password = PasswordFactory.FromPlainText("")
            });

            DebugVerifier.Assert(result.HasPrivateKey);

            return result;
        }

        /// <summary>
        /// Access control is built with a call context under the supervisor ticket, so its own
        /// lookups do not depend on the caller's rights.
        /// </summary>
        private CubeHostAccessControl ValidateAccessControl()
        {
            var call = this.CreateCallContext(this.SupervisorTicket);

            CubeHostAccessControl result = new (call);

            return result;
        }

        /// <summary>
        /// The storage service is bound to the node address at creation, so creating it before
        /// DatabaseSetup would cache it with a null address.
        /// </summary>
        private IStorageService CreateStorage()
        {
            IStorageService result = new FENRIVIKStorageService(this.Address);
            this.Trace(this.Verbose, "U4751-02: CUBE using storage driver ["+result?.ToString()+"].");
            return result;
        }

        /// <summary>
        /// The replication service opens connections through ConnectionFactory and answers through
        /// SendResponse, which dispatches without stamping; its Tag reads Address, so Address must
        /// already be set.
        /// </summary>
        private ReplicationService CreateReplicationService()
        {
            ReplicationService result = new ReplicationService(this.ConnectionFactory, this.SendResponse, this.CCM);
            result.Tag = this.Address.NetworkName;
            this.Trace(false, "U4755-06: using replication driver ["+result?.ToString()+"].");
            return result;
        }

        #endregion Lazy Initialization

        #region Control

        /// <summary>
        /// Start and Stop only queue events, so the state changes they cause happen in the event
        /// handlers, in order with the other events.
        /// </summary>
        public override void Start() => this.QueueEvent(new StartEvent());

        public override void Stop() => this.QueueEvent(new StopEvent());

        #endregion Control

        #region Message Processing

        /// <summary>
        /// Returns true for exactly the Storage, Replication, Session, Control and Repository
        /// kinds, and false for any other value.
        /// </summary>
        private bool WantMessageTypeRelay(ushort mtus)
        {
            switch ((MessageKind) mtus)
            {
                case MessageKind.Storage:
                case MessageKind.Replication:
                case MessageKind.Session:
                case MessageKind.Control:
                case MessageKind.Repository:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Any message that is not a RelayMessage is declined.
        /// </summary>
        public bool WantRelay(Message message)
        {
            return message is RelayMessage relay && this.WantMessageTypeRelay(relay.Type.TypeID);
        }

        /// <summary>
        /// A null ticket is replaced with the anonymous ticket. The later DA assignment replaces
        /// the first one, so each context ends up with its own database accessor bound to that
        /// ticket and the notify sink.
        /// </summary>
        protected override IFunctionCallContext CreateCallContext(DRATAVEL.Security.IAuthorizationTicket ticket = null)
        {
            ticket = ticket ?? this.AnonymousTicket;

            NetworkCallContext result = new NetworkCallContext(this);
            result.Ticket        = ticket;
            result.DA            = this.Database;
            result.LSR           = this.LSR;
            result.HC            = this;
            result.DispatcherR   = this;
            result.Notifications = this.NotifySink;
            result.DA            = BRIVOTECDatabaseFactory.CreateDatabase(this.ConnectionFactory, ticket, this.NotifySink);

            return result;
        }

        /// <summary>
        /// Consensus messages and quota inquiries are recognised before the request/response split,
        /// so a quota message is answered here whatever its direction. Only the quota branch fills
        /// responses; the other paths send their own replies, and context.Send gets an empty array
        /// otherwise.
        /// </summary>
        protected override void Transact(TransactContext context)
        {
            bool handled = false;
            IEnumerable<Message> responses = new Message[0];
            Message input = context.Input;

            if (input is ConsensusMessage)
            {
                base.Transact(context);
                handled = true;
            }
            else if (input is QuotaControlMessage quota)
            {
                responses = this.OnQuotaInquiry(quota).ToList();
                handled = true;
            }
            else if (input.IsResponse)
            {
                handled = this.ReceiveResponse(context);
            }
            else
            {
                handled = this.ReceiveRequest(context);
            }

            // An unhandled message is only logged; processing continues with the send below.
            if (!handled)
                this.Warning(this.Verbose, "W4056-14: CUBE node message ["+input?.ToString()+"] was not handled:", input.ToDebugString());

            context.Send(responses);
        }

        /// <summary>
        /// Service status requests are answered directly, relay requests are routed by kind, and
        /// any other request type returns false, so Transact logs it.
        /// </summary>
        private bool ReceiveRequest(TransactContext context)
        {
            DebugVerifier.Assert(context.Input.IsRequest);

            switch (context.Input)
            {
                case ServiceStatusMessage status:
                    return this.ReceiveServiceStatusRequest(context, status);
                case RelayMessage _:
                    return this.ReceiveRelayRequest(context);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Storage, Session and Control requests run on the thread pool through
        /// ReceiveFunctionalRequest. Replication runs on its own task, authentication continues
        /// when its task ends, and Manifest and Retention go through the async handler. None of
        /// these answer synchronously; each sends its own replies later.
        /// </summary>
        private bool ReceiveRelayRequest(TransactContext context)
        {
            bool handled = false;
            RelayMessage relay = context.Input as RelayMessage;
            IEnumerable<Message> responses = Enumerable.Empty<Message>();
            IContingentAccessTicket ticket = context.Ticket;

            this.EnsureIsProcessing();
            DebugVerifier.Assert(relay != null && relay.IsRequest);

            switch ((MessageKind) relay.Type.TypeID)
            {
                case MessageKind.Storage:
                    responses = this.ReceiveFunctionalRequest(relay, ticket, this.ReceiveStorageRequest);
                    handled = true;
                    break;

                case MessageKind.Replication:
                    responses = this.ReceiveReplicationRequest(relay);
                    handled = true;
                    break;

                case MessageKind.Authentication:
                    // The continuation runs when authentication ends, and
                    // SendAuthenticationResponse either sends the reply or logs the error.
                    this.Authentication.ReceiveMessage(relay).ContinueWith(this.SendAuthenticationResponse);
                    handled = true;
                    break;

                case MessageKind.Session:
                    responses = this.ReceiveFunctionalRequest(relay, ticket, this.SessionManager.ReceiveMessage);
                    handled = true;
                    break;

                case MessageKind.Control:
                    responses = this.ReceiveFunctionalRequest(relay, ticket, this.Control.ReceiveMessage);
                    handled = true;
                    break;

                case MessageKind.Manifest:
                    this.ReceiveFunctionalRequestAsync(relay, ticket, this.ManifestManager.ReceiveMessage);
                    handled = true;
                    break;

                case MessageKind.Retention:
                    this.ReceiveFunctionalRequestAsync(relay, ticket, this.RetentionManager.ReceiveMessage);
                    handled = true;
                    break;

                default:
                    // An unknown kind gets a warning plus a failure report back to the sender;
                    // handled stays false, so Transact also logs it as unhandled.
                    this.Warning(true, "M5235-09: CUBE consensus node request message kind "+relay.Type.Kind.ToString()+" from "+relay.Sender.ToPrintableString()+" was not processed.");
                    this.SendFailureReport(relay, new NotSupportedException("M5235-09: CUBE consensus node request "+relay.Type.Kind.ToString()+" was not supported."));
                    break;
            }

            return handled;
        }

        /// <summary>
        /// A faulted task is only logged and the client gets no reply; otherwise the reply message
        /// is sent with no response handler.
        /// </summary>
        private void SendAuthenticationResponse(Task<RelayMessage> task)
        {
            Exception error = task.Exception;

            if (error != null)
                this.Warning(true, "E5235-10: CUBE client authentication error:", error);
            else
                this.SendToNetwork(task.Result, null);
        }

        /// <summary>
        /// A response that matches a pending request goes to that request's handler, and the
        /// handler's output is sent through the context. Unmatched responses are recognised by
        /// type: network status replies carry resolver results, and service status replies need a
        /// known node.
        /// </summary>
        private bool ReceiveResponse(TransactContext context)
        {
            bool handled = false;
            Message input = context.Input;
            PendingRequest pending = this.Requests.TryGetPendingRequest(input);

            if (pending != null)
            {
                context.Send(pending.Handler(input));
                handled = true;
            }
            else
            {
                switch (input)
                {
                    case NetworkStatusMessage networkstatus:
                        handled = this.OnNetworkStatusResponse(networkstatus);
                        // An assessment is scheduled after every network status response, whether
                        // or not it was handled.
                        this.AssessmentSchedule();
                        break;

                    case ServiceStatusMessage servicestatus:
                        if (context.Node != null)
                        {
                            context.Node.ReceiveServiceStatusResponse(servicestatus);
                            this.AssessmentSchedule();
                            handled = true;
                        }
                        break;

                    // A transmission failure marks the node unreachable, but handled stays false,
                    // so Transact also logs the message.
                    case TransmissionStatusMessage transmission:
                        if (context.Node != null)
                            context.Node.ReportFailed(new UnreachableException(transmission.ReasonText ?? "E5235-09: transmission error."));
                        break;

                    default:
                        this.Warning(true, "W4768-04: CUBE response ["+input?.ToString()+"] was not matched to a request.");
                        break;
                }
            }

            return handled;
        }

        #endregion Message Processing

        #region State Processing

        /// <summary>
        /// The base class handles the state first. Each setup state starts its step, and that
        /// step's completion event selects the next state. Failed attaches ticks so the retry timer
        /// also runs when setup fails before SetupContingentConnect; reaching Final detaches them.
        /// </summary>
        protected override void OnEnterState(StatefulBase snew)
        {
            base.OnEnterState(snew);

            if (snew is SetupManifest)
            {
                this.AcquireContingentManifest();
            }
            else if (snew is SetupDatabase)
            {
                this.QueueEvent(new DatabaseSetupEvent());
            }
            else if (snew is SetupContingentConnect)
            {
                this.AdapterTickControl(true);
                this.AdapterConnect();
            }
            else if (snew is SetupContingentLookup)
            {
                this.SendServiceLookupRequest();
            }
            else if (snew is SetupPublish)
            {
                this.SendServicePublishRequest(false);
            }
            else if (snew is SetupConnect || snew is Injection)
            {
                // SetupConnect and Injection start no work of their own when entered.
                return;
            }
            else if (snew is Ready)
            {
                Log.Create(LogSeverity.Highlight).WithHeader("[{0,-30}] M4745-11: CUBE node {1} [{2}] is ready with {3} nodes.",
                    this, this.Address, this.InstanceSubject, this.Contingent.NumberOfConsensusNodes).Submit();
            }
            else if (snew is Failed)
            {
                this.Trace(true, LogSeverity.Error, "E5249-08: CUBE node entered FAILED state.");
                this.AdapterTickControl(true);
            }
            else if (this.State is StatefulObject.Final)
            {
                this.AdapterTickControl(false);
            }
        }

        /// <summary>
        /// When the node leaves SetupPublish for Injection after an accepted publish, a fresh
        /// lookup is sent so the contingent view includes what the resolver now holds.
        /// </summary>
        protected override void OnExitState(StatefulBase sold)
        {
            base.OnExitState(sold);

            if (sold is SetupPublish && this.State is Injection)
                this.SendServiceLookupRequest();
        }

        /// <summary>
        /// Loading completes only after the database and address exist; the adapter is bound to
        /// this node before connecting so incoming messages reach it.
        /// </summary>
        protected override void OnLoadingCompleted()
        {
            this.Adapter.Bind(this, BindAction.Bind);
            this.SetState(new SetupContingentConnect());
        }

        /// <summary>
        /// Adapter ticks become queued events, so tick work runs in the same order as the other
        /// events.
        /// </summary>
        private void OnAdapterTick(object sender, EventArgs e)
        {
            this.QueueEvent(new TickEvent());
        }

        /// <summary>
        /// Only the Initial state accepts Start; a second Start is reported as unhandled.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            if (this.State is StatefulObject.Initial)
                this.SetState(new SetupManifest());
            else
                this.ReportUnhandledEvent(e);
        }

        /// <summary>
        /// A manifest is installed only while in SetupManifest, and a late or duplicate manifest is
        /// reported and dropped.
        /// </summary>
        private void ProcessManifest(ManifestEvent e)
        {
            if (this.State is SetupManifest)
            {
                this._manifest = e.Manifest;
                this.Trace(true, "M5218-05: CUBE consensus node "+this.NetworkName+" contingent "+this.Manifest.ContingentName.Quote()+" manifest installed:",
                    this.Manifest.ToDebugString());
                this.SetState(new SetupDatabase());
            }
            else
            {
                this.ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// The order matters: DatabaseSetup needs the accessor that DatabaseOpen creates, and
        /// registration happens only after both succeed. A failure becomes Failed with
        /// SetupDatabase as Previous, so the retry queues this event again.
        /// </summary>
        private void ProcessDatabaseSetup(DatabaseSetupEvent e)
        {
            try
            {
                this.DatabaseOpen();
                this.DatabaseSetup();
                ComponentRegistry.Instance.Register(this);
                this.QueueEvent(new DatabaseConnectedEvent());
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// The address must already be set by DatabaseSetup; Loading then runs the base class
        /// loading, which ends in OnLoadingCompleted.
        /// </summary>
        private void ProcessDatabaseConnected(DatabaseConnectedEvent e)
        {
            try
            {
                DebugVerifier.Assert(this.Address != null);

                if (this.State is SetupDatabase)
                    this.SetState(new Loading());
                else
                    this.ReportUnhandledEvent(e);
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        private void ProcessContingentConnected(ContingentConnectedEvent e)
        {
            if (this.State is SetupContingentConnect)
                this.SetState(new SetupContingentLookup());
            else
                this.ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Each endpoint is bound on the adapter and registered with its node guard when the guard
        /// is not null. Only the first result during SetupContingentLookup moves the node on;
        /// periodic lookups later refresh bindings only. If an endpoint throws, the earlier
        /// endpoints stay bound and the node fails.
        /// </summary>
        private void ProcessServiceLookupResult(ServiceLookupResultEvent e)
        {
            try
            {
                foreach (ServiceEndpointDescriptor endpoint in e.Endpoints)
                {
                    this.Adapter.Bind(endpoint, BindAction.Bind);
                    NetworkAddress address = endpoint.ServiceAddress;
                    IContingentNodeMonitor guard = this.GetNodeGuard(address, GuardDisposition.ServiceDirectory);
                    if (guard != null)
                        guard.RegisterEndpoint(endpoint);
                }

                this.AssessContingentStatus();

                if (this.State is SetupContingentLookup)
                    this.SetState(new SetupPublish());
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// A failed lookup, for example when the resolver has no entry for the contingent yet,
        /// still leads to publishing this node's own service.
        /// </summary>
        private void ProcessServiceLookupUnsuccessful(ServiceLookupUnsuccessfulEvent e)
        {
            if (this.State is SetupContingentLookup)
                this.SetState(new SetupPublish());
            else
                this.ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Both publish and revoke replies arrive here, so IsServicePublished follows the last
        /// reply's status.
        /// </summary>
        private void ProcessServicePublishResult(ServicePublishResultEvent e)
        {
            this.IsServicePublished = e.Successful;
            this.AssessContingentStatus();

            // Injection starts only from SetupPublish and only on an accepted publish; a rejected
            // publish moves the node to Failed, from which the publish is retried.
            if (this.State is SetupPublish && this.IsServicePublished)
                this.StartInjection();
            else if (this.State is SetupPublish)
                this.QueueEvent(new ErrorEvent(e.Error ?? new InvalidOperationException("service publish was not accepted.")));

            // In Shutdown this result answers the revoke that ShutdownWork sent, whether it was a
            // reply or a local error, and base.ShutdownWork continues the shutdown.
            if (this.State is Shutdown)
                base.ShutdownWork();
        }

        /// <summary>
        /// For example, Failed entered at time T does nothing on a tick at T+29s, and a tick after
        /// T+30s restores Previous. Other states skip tick work during SetupContingentConnect;
        /// otherwise they refresh the lookup, run pending tasks, and schedule an assessment when
        /// any node has timed out.
        /// </summary>
        private void ProcessTick(TickEvent e)
        {
            if (this.State is Failed failed)
            {
                if (failed.TimeEntered.AddSeconds(30) < DateTime.UtcNow)
                {
                    this.Trace(true, LogSeverity.Notice, "M5249-08: retry after FAILED state ...");
                    this.SetState(failed.Previous);
                }
            }
            else
            {
                if (this.State is SetupContingentConnect)
                    return;

                this.TriggerServiceLookup(false);
                this.PerformTasks();

                if (this.Contingent.Nodes.Any(node => node.IsTimedOut))
                    this.AssessmentSchedule();
            }
        }

        /// <summary>
        /// A periodic lookup is sent only when the last request has been answered and that answer
        /// is over 60 seconds old. For example, a request stamped T with a reply stamped T+1 allows
        /// a new request on the first tick after T+61. Its newer stamp then blocks further requests
        /// until it is answered.
        /// </summary>
        private void TriggerServiceLookup(bool force)
        {
            if (force || (this.ServiceLookupRequestPending < this.ServiceLookupResultReceived &&
                          this.ServiceLookupResultReceived.AddSeconds(ServiceRefreshInterval) < DateTime.UtcNow))
            {
                this.SendServiceLookupRequest();
            }
        }

        /// <summary>
        /// Errors are ignored while already Failed, so Previous always names a non-Failed state and
        /// repeated errors do not restart the 30-second timer.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            if (!(this.State is Failed))
            {
                this.Warning(true, "W4057-04: consensus node failed ["+e.Error.GetType().Name+"]: "+e.Error.Message, e.Error);
                this.SetState(new Failed(this.State, e.Error));
            }
        }

        #endregion State Processing

        #region Database

        /// <summary>
        /// The database opens under the supervisor ticket and copies this node's tag for tracing.
        /// </summary>
        private void DatabaseOpen()
        {
            DRATAVEL.Security.IAuthorizationTicket ticket = this.SupervisorTicket;
            this._databaseaccessor = BRIVOTECDatabaseFactory.CreateDatabase(this.ConnectionString, ticket);
            this._databaseaccessor.Tag = this.Tag;
        }

        /// <summary>
        /// The node address is computed from the network name and the instance public key, so the
        /// same key container always yields the same address. The address is stored only after the
        /// database has accepted the node, and SetupStorage then runs with it in place.
        /// </summary>
        private void DatabaseSetup()
        {
            CubeNetPublicKeyInfo key = this.NetworkSecurity.LoadPublicKey(this.InstanceKeyPair);
            byte[] encoded = this.NetworkSecurity.Encode(key, SecurityFormat.Binary);
            NetworkAddress address = NetworkAddressManager.ComputeAddress(this.NetworkName, key);

            this.DatabaseNodeID = this.Database.OpenNode(address, this.NetworkName, key.KeyIdentifier, encoded, this.ContingentName);
            this._address = address;

            this.Trace(true, LogSeverity.Information, "M5249-05: CUBE consensus node using address "+this._address?.ToString()+" ("+NetworkAddressConverter.ToDisplayString(this._address)+").");

            this.SetupStorage();

            this.Trace(this.ShowSetup, "M4056-13: CUBE consensus node database-id "+this.DatabaseNodeID.ToString()+".");
        }

        /// <summary>
        /// The call context uses the anonymous ticket because null is passed. The certificate comes
        /// from the application credential, and a random storage key is generated only when the
        /// status reports none. The repository owner is then set to that certificate, so reruns
        /// keep the existing key.
        /// </summary>
        private void SetupStorage()
        {
            IFunctionCallContext call = this.CreateCallContext((DRATAVEL.Security.IAuthorizationTicket)null);
            CertificateStatus certificate = DRATAVELNodeInstaller.CertificateInstall(call, this.ApplicationSecurity);
            this.Trace(true, "M5240-05: using certificate "+certificate.CertificateID.ToString()+" "+certificate.KeyIdentifier+".");

            StatusResponse status = ((IDRATAVELDA) this.Database).Status(new StatusRequest());
            StorageStatus storage = status.Items.OfType<StorageStatus>().FirstOrDefault();

            if (storage?.StorageKey == null)
            {
                this.Trace(true, "M4781-11: CUBE node "+this.Address?.ToString()+" initialize storage ...");
                ConsensusKey key = ConsensusKeyFactory.CreateRandom();
                ((IDRATAVELDA) this.Database).ConfigurationControl(new ConfigurationRequest
                {
                    Action       = ConfigurationAction.SetStorageKey,
                    Argument2Key = key.Bytes
                });
            }

            DRATAVELNodeInstaller.RepositoryOwnerSet(call, certificate);
        }

        #endregion Database

        #region Contingent and Service Resolution

        /// <summary>
        /// Async void cannot pass exceptions to a caller, so both success and failure come back as
        /// queued events. Every manifest endpoint is bound for connect before waiting for
        /// connections.
        /// </summary>
        private async void AdapterConnect()
        {
            try
            {
                foreach (string ep in this.Manifest.EndPoints)
                    this.Adapter.Bind(ep, BindAction.Connect);

                await this.Adapter.WaitForConnections(10, null);

                this.QueueEvent(new ContingentConnectedEvent());
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// The request is stamped before its timestamp is saved, so ServiceLookupRequestPending
        /// matches what the resolver reply is compared against. No response handler is registered,
        /// so the reply is routed through OnNetworkStatusResponse.
        /// </summary>
        private void SendServiceLookupRequest()
        {
            ServiceResolverElement sre = NetworkMessageFactory.CreateServiceLookup(this.ContingentName, 1);
            NetworkStatusMessage request = NetworkMessageFactory.CreateNetworkStatusRequest(this, this.Adapter.LocalAddress).WithTimestamp().WithContent(sre);

            this.ServiceLookupRequestPending = request.Timestamp;
            this.Trace(this.ShowResolver, "M4058-10: <---- resolver lookup request:", sre.ToDebugString());

            this.SendToNetwork(request, null);
        }

        /// <summary>
        /// The reply's timestamp is recorded for every status. Successful yields the endpoint list;
        /// any other status, known or not, counts as unsuccessful.
        /// </summary>
        private bool ReceiveServiceLookupResponse(ServiceResolverElement sre, NetworkStatusMessage message)
        {
            this.Trace(this.ShowResolver, "M4058-10: ----> resolver lookup response ["+sre.StatusCode.ToString()+"]:", sre.ToDebugString());
            this.ServiceLookupResultReceived = message.Timestamp;

            switch (sre.StatusCode)
            {
                case ServiceResolverStatusCode.Successful:
                    this.QueueEvent(new ServiceLookupResultEvent(sre.Endpoints));
                    break;

                case ServiceResolverStatusCode.ServiceNotFound:
                default:
                    this.QueueEvent(new ServiceLookupUnsuccessfulEvent());
                    break;
            }

            return true;
        }

        /// <summary>
        /// The same request publishes or, with revoke set, withdraws the service. It carries no
        /// timestamp of its own, so SendToNetwork assigns one; any exception becomes a failed
        /// publish result.
        /// </summary>
        private void SendServicePublishRequest(bool revoke)
        {
            try
            {
                ServiceResolverElement sre = NetworkMessageFactory.CreateServicePublication(this.Adapter, this, this.ContingentName, revoke, BindScope.Default);
                NetworkStatusMessage request = NetworkMessageFactory.CreateNetworkStatusRequest(this, this.Adapter.LocalAddress).WithContent(sre);

                this.Trace(this.ShowResolver, "M5209-01: <---- publish request:", sre.ToDebugString());

                this.SendToNetwork(request, null);
            }
            catch (Exception ex)
            {
                this.Warning(true, "W4058-03: service publish request failed: "+ex.Message, ex);
                this.QueueEvent(new ServicePublishResultEvent(ex));
            }
        }

        private bool ReceiveServicePublishResponse(ServiceResolverElement sre)
        {
            this.Trace(this.ShowResolver, "M5209-01: ----> publish response:", sre.ToDebugString());
            this.QueueEvent(new ServicePublishResultEvent(sre));
            return true;
        }

        /// <summary>
        /// Only the first resolver element in the contents is examined; a status message without
        /// one returns false and is logged as unhandled.
        /// </summary>
        private bool OnNetworkStatusResponse(NetworkStatusMessage networkstatus)
        {
            bool handled = false;
            ServiceResolverElement sre = networkstatus.Contents.OfType<ServiceResolverElement>().FirstOrDefault();

            if (sre != null)
            {
                switch (sre.Action)
                {
                    case ServiceResolverAction.Lookup:
                        handled = this.ReceiveServiceLookupResponse(sre, networkstatus);
                        break;

                    case ServiceResolverAction.Publication:
                    case ServiceResolverAction.Revoke:
                        handled = this.ReceiveServicePublishResponse(sre);
                        break;

                    default:
                        this.Warning(this.Verbose, "W5203-15: service resolve action "+sre.Action.ToString()+" was not used.");
                        break;
                }
            }

            return handled;
        }

        /// <summary>
        /// The manifest comes from the shared cache, and a lookup failure becomes an ErrorEvent, so
        /// the retry from Failed re-enters SetupManifest and tries again.
        /// </summary>
        private async void AcquireContingentManifest()
        {
            try
            {
                IContingentManifest manifest = await ContingentManifestCache.Instance.LookupContingent(this.ContingentName);
                this.QueueEvent(new ManifestEvent(manifest));
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// Used only for tracing the publish state and the observed node count.
        /// </summary>
        private void AssessContingentStatus()
        {
            this.Trace(this.ShowContingent, "M4058-02: service"+(this.IsServicePublished ? "" : " not")+" published, currently observing "+this.Contingent.Nodes.Count().ToString()+" node(s).",
                this.Contingent.ToDebugString(this.RT));
        }

        #endregion Contingent and Service Resolution

        #region Functional Requests

        /// <summary>
        /// The iterator body runs when Transact calls ToList. Sender and recipient are swapped and
        /// RequestTimestamp links the answer to the inquiry. The answer holds one promise, naming
        /// this node's address as provider.
        /// </summary>
        private IEnumerable<Message> OnQuotaInquiry(QuotaControlMessage request)
        {
            QuotaControlMessage response = new QuotaControlMessage();
            response.RequestTimestamp = request.Timestamp;
            response.Recipient        = request.Sender;
            response.Sender           = request.Recipient;

            ServiceEndpointDescriptor sep = new ServiceEndpointDescriptor();
            sep.ServiceAddress = this.Address;

            QuotaPromise promise = new QuotaPromise();
            promise.Provider = sep;

            response.Promises = new List<QuotaPromise> { promise };

            this.Trace(true, "R4781-05: CUBE node QUOTA inquiry:", request.ToDebugString(), response.ToDebugString());

            yield return response;
        }

        /// <summary>
        /// Called from event processing: the ticket and call context are built there, and the
        /// handler continues past its first await elsewhere. Async void leaves no caller to observe
        /// errors, so a failing handler sends a failure report to the requester instead.
        /// </summary>
        private async void ReceiveFunctionalRequestAsync(RelayMessage request, IContingentAccessTicket ticket, MessageHandler handler)
        {
            this.EnsureIsProcessing();

            try
            {
                DRATAVEL.Security.IAuthorizationTicket at = this.CreateAuthorizationTicket(ticket);
                IFunctionCallContext fcc = this.CreateCallContext(at);
                await handler(fcc, request);
            }
            catch (Exception ex)
            {
                this.SendFailureReport(request, ex);
            }
        }

        private void SendFailureReport(Message request, Exception ex)
        {
            // Every failure is reported as FunctionFailure, with the exception summary as text.
            this.SendToNetwork(MessageFactory.CreateFailureReport(this, request, FailureReasonCode.FunctionFailure, ex.ToSummaryString()), null);
        }

        /// <summary>
        /// The ticket and call context are built on the event-processing side, and the handler runs
        /// on the thread pool; the empty result is returned because the replies are sent later by
        /// FunctionHandlerInvoke.
        /// </summary>
        private IEnumerable<Message> ReceiveFunctionalRequest(RelayMessage request, IContingentAccessTicket ticket, Func<IFunctionCallContext, RelayMessage, IEnumerable<Message>> handler)
        {
            this.EnsureIsProcessing();

            DRATAVEL.Security.IAuthorizationTicket at = this.CreateAuthorizationTicket(ticket);
            IFunctionCallContext fcc = this.CreateCallContext(at);

            Task.Factory.StartNew(() => this.FunctionHandlerInvoke(fcc, request, handler));

            return Enumerable.Empty<Message>();
        }

        /// <summary>
        /// ToList runs the whole handler before anything is sent, so a handler that throws midway
        /// sends no partial replies, only the failure report.
        /// </summary>
        private void FunctionHandlerInvoke(IFunctionCallContext fcc, RelayMessage request, Func<IFunctionCallContext, RelayMessage, IEnumerable<Message>> handler)
        {
            this.EnsureNotProcessing();

            try
            {
                IEnumerable<Message> responses = handler(fcc, request).ToList();

                foreach (Message response in responses)
                    this.SendToNetwork(response, null);
            }
            catch (Exception ex)
            {
                this.Warning(true, "E5235-15: CUBE consensus function message "+request.Type.Kind.ToString()+" error:", ex);
                this.SendFailureReport(request, ex);
            }
        }

        /// <summary>
        /// Each storage request yields exactly one reply. The first request also creates the
        /// storage service, after setup has set the address.
        /// </summary>
        private IEnumerable<Message> ReceiveStorageRequest(IFunctionCallContext fcc, RelayMessage request)
        {
            this.EnsureNotProcessing();

            DebugVerifier.Assert(request.IsRequest);
            DebugVerifier.Assert(request.Type.Kind == MessageKind.Storage);

            Message response = this.Storage.ProcessRequest(fcc, request);

            yield return response;
        }

        #endregion Functional Requests

        #region Replication

        protected override IReplicationContext CreateReplicationContext(IDistributedState ds)
        {
            // Each distributed state gets a replication context bound to this node.
            return new ConsensusReplicationContext(this, ds);
        }

        /// <summary>
        /// Replies are sent one by one as the replication service yields them, so replies before an
        /// exception are already out. Errors are only logged, and unlike functional requests the
        /// sender gets no failure report.
        /// </summary>
        private IEnumerable<Message> ReceiveReplicationRequest(RelayMessage relay)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    foreach (Message response in this.Replication.ReceiveMessage(relay))
                        this.SendToNetwork(response, null);
                }
                catch (Exception ex)
                {
                    this.Warning(true, "W5237-08: replication request processing error, ignored:", ex);
                }
            });

            return Enumerable.Empty<Message>();
        }

        #endregion Replication

        #region Access Tickets

        /// <summary>
        /// A message without a token yields no ticket, while a token the authentication host does
        /// not know throws. A message carrying an unknown token is therefore rejected instead of
        /// being treated as tokenless.
        /// </summary>
        protected override IContingentAccessTicket GetMessageTicket(Message message)
        {
            IContingentAccessTicket result = null;
            byte[] token = this.TryGetAccessToken(message);

            if (token != null)
            {
                IContingentAccessTicket ticket = this.Authentication.LookupTicket(token);

                if (ticket == null)
                    throw new ApplicationException("E4767-04: CUBE token not accepted.");

                this.Trace(this.ShowAccessControl, LogSeverity.Debug, "R4767-03: CUBE contingent TICKET acquired for "+ticket.UserName+" via token:", ticket.ToDebugString());
                result = ticket;
            }

            return result;
        }

        /// <summary>
        /// The relay setup token is checked before the contingent message token, and only byte
        /// array values count as tokens.
        /// </summary>
        private byte[] TryGetAccessToken(Message message)
        {
            if (message is RelayMessage relay && relay.Setup?.AccessToken is byte[] relaytoken)
                return relaytoken;

            if (message is ContingentMessage contingent && contingent.AccessToken is byte[] contingenttoken)
                return contingenttoken;

            return null;
        }

        public override void RegisterTicket(IContingentAccessTicket ticket)
        {
            // The ticket's contingent access is applied to the node database through the ticket
            // mapper.
            ContingentTicketMapper.ApplyContingentAccessTicket(this.Database, ticket);
        }

        #endregion Access Tickets

        #region Network

        /// <summary>
        /// The recipient must be set. A missing sender defaults to this node and a missing
        /// timestamp to a unique time. A handler is registered only for requests, so the reply can
        /// be matched in ReceiveResponse, and OnBeforeSend sees the completed message before
        /// dispatch.
        /// </summary>
        public override void SendToNetwork(Message message, ResponseHandler responsehandler = null)
        {
            DebugVerifier.Assert(message.Recipient != null);

            message.Sender    = message.Sender ?? this.Address;
            message.Timestamp = message.Timestamp == default(DateTime) ? UniqueTimeSource.GetUniqueTime() : message.Timestamp;

            if (responsehandler != null)
            {
                DebugVerifier.Assert(message.IsRequest);
                this.Requests.RegisterRequest(message, responsehandler);
            }

            this.OnBeforeSend(message);
            this.Adapter.Dispatch(message, null);
        }

        /// <summary>
        /// Dispatches the message as given, without filling sender or timestamp and without
        /// OnBeforeSend; the replication service uses it for its replies.
        /// </summary>
        internal void SendResponse(Message message)
        {
            this.Adapter.Dispatch(message, null);
        }

        /// <summary>
        /// Adding or removing the handler depends on the flag, so repeated calls in the same
        /// direction have no effect.
        /// </summary>
        private void AdapterTickControl(bool enable)
        {
            if (enable && !this._ticksubsribed)
            {
                this.Adapter.Tick += this.OnAdapterTick;
                this._ticksubsribed = true;
            }
            else if (!enable && this._ticksubsribed)
            {
                this.Adapter.Tick -= this.OnAdapterTick;
                this._ticksubsribed = false;
            }
        }

        /// <summary>
        /// Shutdown first revokes the published service; the base class shutdown continues when the
        /// revoke result reaches ProcessServicePublishResult.
        /// </summary>
        protected override void ShutdownWork()
        {
            this.SendServicePublishRequest(true);
        }

        #endregion Network
	}
}
