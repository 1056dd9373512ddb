/*
 * Keeps per-contingent client state and builds each piece on first use. It chains the manifest
 * into endpoints, the endpoints into the network adapter, and the adapter into a started client
 * node; every link is a cached lazy task. The node raises ticket and token events, which are
 * answered from caches keyed by qualified user name and by ticket plus address. Bind must run
 * before anything first reads Adapter, because the given adapter and endpoints are only read when
 * the adapter is built. Each cached task is shared by every later caller, including a task that
 * failed.
 */
using Common;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Contingent;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using CUBE4744.Monitoring;
using Security.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CUBE4744
{
    /// <summary>
    /// Holds the access ticket for one client certificate; authentication runs at most once, on the
    /// first read of Ticket.
    /// </summary>
    internal class ContingentTicketEntry
    {
        readonly Lazy<Task<IContingentAccessTicket>> _ticket;

        public X509Certificate2 ClientCertificate { get; }

        public CUBE4744ContingentEntry Parent { get; }

        public Task<IContingentAccessTicket> Ticket => _ticket.Value;

        public ContingentTicketEntry(CUBE4744ContingentEntry parent, X509Certificate2 cert)
        {
            Parent = parent;
            ClientCertificate = cert;
            _ticket = new Lazy<Task<IContingentAccessTicket>>(ValidateTicket);
        }

        /// <summary>
        /// Authenticates with the certificate through the parent's client node, so reading Ticket
        /// may also start that node. The received ticket is reported to the security monitor before
        /// it is returned.
        /// </summary>
        async Task<IContingentAccessTicket> ValidateTicket()
        {
            IClientSecurityContext security = new ClientSecurityContext(ClientCertificate);
            var authenticate = new BRIVOTEC.Consensus.Client.Operations.AuthOperation(security);
            var node = await Parent.ClientNode;
            await node.Execute(authenticate);
            var ticket = authenticate.TicketReceived;
            CUBESecurityMonitor.Report(SecurityEventCode.AccessTicketReceive, ticket, this);
            return ticket;
        }
    }

    /// <summary>
    /// Each Lazy task field below is created at most once, and the same task is returned to every
    /// caller.
    /// </summary>
    internal class CUBE4744ContingentEntry : IContingentEntry
    {
        readonly Lazy<Task<string[]>> _endpoints;

        readonly Lazy<Task<IContingentManifest>> _manifest;

        readonly Lazy<Task<IContingentClientNode>> _clientnode;

        readonly Lazy<Task<IContingentSimulator>> _simulator;

        readonly Dictionary<string, ContingentTicketEntry> _tickets;

        readonly Dictionary<string, TokenEntry> _tokens;

        readonly Lazy<Task<INetworkAdapter>> _adapter;

        readonly Common.Collections.OrderedSet<string> _givenendpoints;

        readonly Lazy<IContingentViewer> _viewer;

        /// <summary>
        /// Set only by Bind, and read when the adapter is built; null means a new
        /// InternetNetworkAdapter is created.
        /// </summary>
        INetworkAdapter _givenadapter;

        public Task<INetworkAdapter> Adapter => _adapter.Value;

        /// <summary>
        /// This reads the singleton manager, not Manager, so an entry owned by another manager
        /// instance still uses the singleton's credential.
        /// </summary>
        public X509Certificate2 DefaultCredential => CUBE4744ContingentManager.Instance.DefaultCredential;

        public Task<IContingentManifest> Manifest => _manifest.Value;

        public Task<IContingentClientNode> ClientNode => _clientnode.Value;

        public string ContingentName { get; }

        static ContingentManifestCache CMC => ContingentManifestCache.Instance;

        public Task<string[]> EndPoints => _endpoints.Value;

        public CUBE4744ContingentManager Manager { get; }

        public IContingentViewer Viewer => _viewer.Value;

        public Task<IContingentSimulator> Simulator => _simulator.Value;

        /// <summary>
        /// The explicit interface members block on Result, so the first call can wait for the whole
        /// manifest, endpoint and adapter chain and rethrow any failure.
        /// </summary>
        INetworkAdapter IContingentEntry.Adapter => Adapter.Result;

        IContingentManifest IContingentEntry.Manifest => Manifest.Result;

        Task<IContingentManifest> IContingentEntry.GetManifestAsync() => Manifest;

        Task<IContingentSimulator> IContingentEntry.GetSimulatorAsync() => Simulator;

        Task<IContingentClientNode> IContingentEntry.GetNode() => ClientNode;

        public CUBE4744ContingentEntry(CUBE4744ContingentManager manager, string contingent)
        {
            Manager = manager;
            // The name is checked before any state is built, so an invalid name leaves no
            // half-made entry.
            if (!ContingentManifestCache.IsValidContingentName(contingent))
                throw new ArgumentException("E4776-14: contingent name invalid.");
            ContingentName = contingent;
            _adapter = new Lazy<Task<INetworkAdapter>>(ValidateAdapter);
            _manifest = new Lazy<Task<IContingentManifest>>(ValidateManifest);
            _clientnode = new Lazy<Task<IContingentClientNode>>(ValidateClientNode);
            _endpoints = new Lazy<Task<string[]>>(ValidateEndPoints);
            _tickets = new Dictionary<string, ContingentTicketEntry>();
            _tokens = new Dictionary<string, TokenEntry>();
            _givenendpoints = new Common.Collections.OrderedSet<string>();
            _viewer = new Lazy<IContingentViewer>(ValidateViewer);
            _simulator = new Lazy<Task<IContingentSimulator>>(ValidateSimulator);
        }

        public override string ToString() => GetType().Name;

        void Trace(string message)
        {
            Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        protected void Check(bool condition, string message = null)
        {
            if (!condition)
                throw new ApplicationException(message ?? "E4764-12: contingent entry CHECK.");
        }

        /// <summary>
        /// The manifest comes from the shared cache by name, so entries with the same name resolve
        /// through one lookup path.
        /// </summary>
        private Task<IContingentManifest> ValidateManifest()
        {
            return CMC.LookupContingent(ContingentName);
        }

        /// <summary>
        /// Endpoints given through Bind come ahead of the manifest's own endpoints in the combined
        /// set.
        /// </summary>
        async Task<string[]> ValidateEndPoints()
        {
            var manifest = await this.Manifest;
            var endpoints = new Common.Collections.OrderedSet<string>(_givenendpoints.Concat(manifest.EndPoints));
            return endpoints.ToArray();
        }

        /// <summary>
        /// Reading EndPoints here also forces the manifest load. Every endpoint is bound with
        /// Connect, whether the adapter was given or created here.
        /// </summary>
        async Task<INetworkAdapter> ValidateAdapter()
        {
            INetworkAdapter result = _givenadapter;
            if (_givenadapter == null)
            {
                Trace("M4780-01: CUBE client adapter creating ...");
                result = new InternetNetworkAdapter();
            }
            foreach (string endpoint in await EndPoints)
            {
                Trace($"M4776-16: CUBE client [{result}] connect " + endpoint.Quote() + " ...");
                result.Bind(endpoint, BRIVOTEC.Network.Logical.Data.BindAction.Connect);
            }
            return result;
        }

        /// <summary>
        /// The order matters: the simulator is started first when enabled, then the adapter is
        /// connected. Both handlers are attached before Start is awaited, so the node has them in
        /// place when it starts.
        /// </summary>
        async Task<IContingentClientNode> ValidateClientNode()
        {
            await EnableSimulator();
            var adapter = await Adapter;
            var node = new ContingentClientNode(adapter, ContingentName);
            node.TicketEvent += OnTicketEvent;
            node.TokenEvent += OnTokenEvent;
            await node.Start();
            Log.Highlight("M4786-02: contingent client node [{0}] started.", node);
            return node;
        }

        /// <summary>
        /// The completion callback is always invoked, with either a ticket and a null error or a
        /// null ticket and the pruned error. A failure is therefore logged and passed back instead
        /// of escaping this async void method.
        /// </summary>
        async void AcquireTicket(BRIVOTEC.Consensus.Client.Events.ContingentTicketEventArgs e)
        {
            Exception error = null;
            IContingentAccessTicket ticket = null;
            X509Certificate2 cert = e.Security.GetCertificate();
            try
            {
                ticket = await GetTicket(cert);
                // A ticket without a client certificate is turned into an error here, because
                // GetTokenEntry later needs that certificate.
                Check(ticket.ClientCertificate != null);
            }
            catch (Exception exc)
            {
                error = exc.PruneToSignificant();
                Log.CreateWarning().WithHeader("W4764-13: acquire ticket error: " + error.Message)
                    .WithExceptionData(error).Submit();
            }
            e.CompletionCallback(ticket, error);
        }

        IContingentViewer ValidateViewer()
        {
            return new ContingentViewer(this, DefaultCredential);
        }

        /// <summary>
        /// Returns null when the manifest is null or carries no ContingentSimulatorConfiguration;
        /// otherwise it returns a wrapper holding the configuration and the manifest.
        /// </summary>
        async Task<IContingentSimulator> ValidateSimulator()
        {
            IContingentManifest manifest;
            ContingentSimulatorConfiguration simcon;
            CUBE4744.Monitoring.ContingentSimulatorWrapper result = null;
            if ((manifest = await Manifest)?.SimulatorConfiguration is ContingentSimulatorConfiguration ccc)
            {
                simcon = ccc;
                result = new CUBE4744.Monitoring.ContingentSimulatorWrapper();
                result.Configuration = simcon;
                result.Manifest = manifest;
            }
            return result;
        }

        async Task EnableSimulator()
        {
            // Runs only when the manager flag is set and a simulator exists; the pattern test
            // rejects a null simulator.
            if (Manager.EnableSimulator && await Simulator is IContingentSimulator simu)
                await simu.Start();
        }

        /// <summary>
        /// When a completed token is already cached, it is set on args and the method returns
        /// without marking the request pending or calling back. Otherwise the request is pending,
        /// and the callback gets either the token or the error.
        /// </summary>
        async void OnTokenEvent(object sender, BRIVOTEC.Consensus.Client.Events.AccessTokenEventArgs args)
        {
            Exception error = null;
            byte[] token = null;
            var entry = GetTokenEntry(args.Ticket, args.Address);
            if ((args.Token = entry.CurrentToken) == null)
            {
                args.IsPending = true;
                try { token = await entry.Token; }
                catch (Exception exc) { error = exc; }
                args.CompletionCallback(token, error);
            }
        }

        private void OnTicketEvent(object sender, BRIVOTEC.Consensus.Client.Events.ContingentTicketEventArgs e)
        {
            // The request is marked pending before returning, and the ticket is fetched on a pool
            // task. This keeps the node's event call from waiting on authentication.
            e.IsPending = true;
            Task.Factory.StartNew(() => AcquireTicket(e));
        }

        public void Bind(INetworkAdapter adapter, params string[] endpoints)
        {
            // The given adapter and endpoints only take effect before the adapter task is created;
            // after that, Bind throws.
            if (_adapter.IsValueCreated)
                throw new InvalidOperationException("E4776-15: adapter was already created.");
            _givenadapter = adapter;
            foreach (string endpoint in endpoints)
                _givenendpoints.Add(endpoint);
        }

        /// <summary>
        /// Tickets are cached per qualified user name. The first certificate seen for a name is the
        /// one used to authenticate; a later certificate with the same name gets the cached ticket
        /// task.
        /// </summary>
        public async Task<IContingentAccessTicket> GetTicket(X509Certificate2 credential)
        {
            string username = CubeNetSecurityConverter.GetQualifiedUserName(credential);
            var entry = GetTicketEntry(username, credential);
            var result = await entry.Ticket;
            return result;
        }

        public async Task<DRATAVEL.ICUBE4365Client> GetClient(X509Certificate2 credential)
        {
            var node = await ClientNode;
            var result = new BRIVOTEC.Consensus.Client.CubeContingentClient(node, credential);
            return result;
        }

        /// <summary>
        /// With cert null, an unknown name returns null instead of creating an entry.
        /// </summary>
        ContingentTicketEntry GetTicketEntry(string username, X509Certificate2 cert = null)
        {
            ContingentTicketEntry entry;
            lock (_tickets)
                if (!_tickets.TryGetValue(username, out entry) && cert != null)
                {
                    entry = new ContingentTicketEntry(this, cert);
                    _tickets.Add(username, entry);
                }
            return entry;
        }

        TokenEntry GetTokenEntry(IContingentAccessTicket ticket, NetworkAddress address)
        {
            Check(ticket.ClientCertificate != null);
            // The key pairs the ticket with the node address, so each pair gets one TokenEntry and
            // one token request.
            string key8 = ticket.TicketKey.ToBase32() + "@" + address.SAddress;
            TokenEntry entry;
            lock (_tokens)
                if (!_tokens.TryGetValue(key8, out entry))
                {
                    entry = new TokenEntry(this, ticket, address);
                    _tokens.Add(key8, entry);
                }
            return entry;
        }
    }
}
