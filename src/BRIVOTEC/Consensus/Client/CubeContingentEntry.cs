/*
 * Holds the client-side state for one named contingent and builds each part lazily on first use,
 * caching the task: the manifest from the shared manifest cache, the endpoint list, the network
 * adapter, an optional simulator and the started client node. Reading ClientNode drives the chain:
 * it starts the simulator if enabled, then creates the adapter, which needs the endpoints, which
 * need the manifest. Bind and SetSimulator are only accepted before the adapter or simulator is
 * created. Ticket and token requests raised by the node are answered from entries cached per user
 * name and per ticket-and-address, and the results go back through the events' completion
 * callbacks.
 */
using BRIVOTEC.Contingent;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Security;
using Common;
using Common.Collections;
using CUBE4744;
using DRATAVEL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BRIVOTEC.Consensus.Client
{
    using Events;

    internal class CubeContingentEntry : IContingentEntry, IDisposable
    {
        private readonly Lazy<Task<IContingentManifest>>
        _manifest;

        private readonly Lazy<Task<IContingentClientNode>>
        _clientnode;

        /// <summary>
        /// Keyed by the qualified user name taken from the certificate; guarded by locking the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, ContingentTicketEntry>
        _tickets;

        /// <summary>
        /// Keyed by the ticket key in Base32, an at sign and the address, so each ticket has its
        /// own token per address.
        /// </summary>
        private readonly Dictionary<string, ContingentTokenEntry>
        _tokens;

        private readonly Lazy<Task<INetworkAdapter>>
        _adapter;

        /// <summary>
        /// Endpoints passed to Bind; they are placed ahead of the manifest's endpoints when the
        /// list is built.
        /// </summary>
        private readonly OrderedSet<string>
        _givenendpoints;

        private readonly Lazy<IContingentViewer>
        _viewer;
        /// <summary>
        /// Set by Bind; when null, ValidateAdapter creates an InternetNetworkAdapter on the
        /// manager's client network.
        /// </summary>
        private INetworkAdapter _givenadapter;

        private readonly Lazy<Task<string[]>>
        _endpoints;

        private readonly Lazy<Task<IContingentSimulator>>
        _simulator;
        /// <summary>
        /// Set by SetSimulator; ValidateSimulator accepts it only if it implements
        /// IContingentSimulator.
        /// </summary>
        private object _givensimulator;

        public Task<INetworkAdapter>
        Adapter => _adapter.Value;

        public Task<IContingentClientNode>
        ClientNode => _clientnode.Value;

        private static ContingentManifestCache CMC => ContingentManifestCache.Instance;

        public string
        ContingentName
        {
            get;
        }

        public X509Certificate2
        DefaultCredential => CubeContingentManager.Instance.DefaultCredential;

        public Task<string[]>
        EndPoints => _endpoints.Value;

        public CubeContingentManager
        Manager
        {
            get;
        }

        public Task<IContingentManifest>
        Manifest => _manifest.Value;

        public Task<IContingentSimulator> Simulator => _simulator.Value;

        public IContingentViewer
        Viewer => _viewer.Value;

        /// <summary>
        /// The name is validated before any lazy value is set up, so an invalid name throws
        /// ArgumentException and no entry exists.
        /// </summary>
        public CubeContingentEntry(CubeContingentManager manager, string contingent)
        {
            Manager = manager;

            if (!ContingentManifestCache.IsValidContingentName(contingent))
            {
                throw new System.ArgumentException("E4776-14: contingent name invalid.");
            }

            ContingentName = contingent;

            _adapter = new Lazy<Task<INetworkAdapter>>(ValidateAdapter);
            _manifest = new Lazy<Task<IContingentManifest>>(ValidateManifest);
            _clientnode = new Lazy<Task<IContingentClientNode>>(ValidateClientNode);
            _endpoints = new Lazy<Task<string[]>>(ValidateEndPoints);

            _tickets = new Dictionary<string, ContingentTicketEntry>();

            _tokens = new Dictionary<string, ContingentTokenEntry>();
            _givenendpoints = new OrderedSet<string>();

            _viewer = new Lazy<IContingentViewer>(ValidateViewer);
            _simulator = new Lazy<Task<IContingentSimulator>>(ValidateSimulator);
        }

        public override string ToString() => "C4744C(" + ContingentName + ")";
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        void Trace(string message)
        {
            Trace(true, LogSeverity.Debug, message);
        }

        void Warning(string message)
        {
            Trace(true, LogSeverity.Warning, message);
        }

        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new System.ApplicationException(message ?? "E4764-12: contingent entry CHECK.");
            }
        }

        private Task<IContingentManifest> ValidateManifest()
        {
            return CMC.LookupContingent(ContingentName);
        }

        /// <summary>
        /// Concatenates the bound endpoints ahead of the manifest's and passes them through an
        /// OrderedSet. An empty result only logs a warning; the empty array is still returned, and
        /// the adapter then binds nothing.
        /// </summary>
        async Task<string[]> ValidateEndPoints()
        {
            var manifest = await Manifest;
            var result = new OrderedSet<string>(_givenendpoints.Concat(manifest.EndPoints)).ToArray();

            if (result.Length == 0)
            {
                Warning("W5204-06: CUBE.UNITY client no endpoints specified.");
            }

            return result;
        }

        /// <summary>
        /// Uses the adapter given to Bind if there is one, otherwise creates one, and binds every
        /// endpoint with Connect in list order; a given adapter is bound to the endpoints as well.
        /// </summary>
        private async Task<INetworkAdapter> ValidateAdapter()
        {
            var result = _givenadapter;

            if (result == null)
            {
                Trace("M4780-01: CUBE client adapter creating ...");

                result = new InternetNetworkAdapter
                {
                    NetworkName = Manager.ClientNetworkName,
                };
            }

            var endpoints = await EndPoints;

            foreach (var endpoint in endpoints)
            {
                Trace("M4776-16: CUBE client [" + result + "] connect " + endpoint.Quote() + " ...");
                result.Bind(endpoint, BindAction.Connect);
            }

            return result;
        }

        /// <summary>
        /// The simulator is started before the adapter is created, and both handlers are attached
        /// before Start, so events the node raises while starting are already answered.
        /// </summary>
        private async Task<IContingentClientNode> ValidateClientNode()
        {
            await EnableSimulator();

            var adapter = await Adapter;
            var result = new ContingentClientNode(adapter, ContingentName);

            result.TicketEvent += OnTicketEvent;
            result.TokenEvent += OnTokenEvent;

            await result.Start();

            Log.Highlight("M4786-02: contingent client node [{0}] started.", result);

            return result;
        }

        /// <summary>
        /// Runs as async void on a pool thread; failures from GetTicket and from the certificate
        /// check are caught, pruned, logged as a warning and passed to the callback. If the check
        /// fails after a ticket arrived, the callback receives the ticket together with the error;
        /// otherwise only one of ticket and error is set.
        /// </summary>
        private async void AcquireTicket(ContingentTicketEventArgs e)
        {
            Exception error = null;
            IContingentAccessTicket ticket = null;
            var cert = e.Security.GetCertificate();

            try
            {
                ticket = await GetTicket(cert);
                Check(ticket.ClientCertificate != null);
            }
            catch (Exception ex)
            {
                error = ex.PruneToSignificant();

                Log.CreateWarning()
                    .WithHeader("W4764-13: acquire ticket error: " + error.Message)
                    .WithExceptionData(error)
                    .Submit();
            }

            e.CompletionCallback(ticket, error);
        }

        IContingentViewer ValidateViewer()
        {
            throw new NotImplementedException("R5250-01: TODO: [ValidateViewer]");
        }

        /// <summary>
        /// The manifest is awaited first in every case. A given simulator must implement
        /// IContingentSimulator, or ArgumentException is thrown; with none given and no simulator
        /// configuration in the manifest, the result is null.
        /// </summary>
        private async Task<IContingentSimulator> ValidateSimulator()
        {
            IContingentSimulator result = null;
            var manifest = await Manifest;

            if (null != _givensimulator)
            {
                switch (_givensimulator)
                {
                    case IContingentSimulator s:
                        result = s;
                        break;

                    default:
                        throw new ArgumentException("E5209-10: given simulator [" + _givensimulator + "] was not supported.");
                }
            }
            else
            {
                var simcon = manifest.SimulatorConfiguration;

                if (simcon != null)
                {
                    throw new NotImplementedException("E5250-01: TODO: create simulator!");
                }
            }

            return result;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so when the manager has the simulator disabled, Simulator
        /// is never read and its lazy task never starts.
        /// </summary>
        private async Task EnableSimulator()
        {
            IContingentSimulator simulator = null;

            if (Manager.EnableSimulator && null != (simulator = await Simulator))
            {
                await simulator.Start();
            }
        }
        public void Dispose()
        {
            _disposal.Dispose();
        }

        /// <summary>
        /// The part before the first await runs while the node is still raising the event, so a
        /// token already held is set on the arguments at once and nothing else happens. Otherwise
        /// IsPending is set before awaiting, and the callback later receives either the token or
        /// the caught exception.
        /// </summary>
        private async void OnTokenEvent(object sender, AccessTokenEventArgs args)
        {
            Exception error = null;
            byte[] token = null;
            var entry = GetTokenEntry(args.Ticket, args.Address);

            args.Token = entry.CurrentToken;

            if (null == args.Token)
            {
                args.IsPending = true;

                try
                {
                    token = await entry.Token;
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                args.CompletionCallback(token, error);
            }
        }

        private void OnTicketEvent(object sender, ContingentTicketEventArgs e)
        {
            e.IsPending = true;
            // IsPending is set before the work is queued, so the node knows the answer will come
            // through the callback; AcquireTicket then runs off the raising thread.
            Task.Factory.StartNew(() => AcquireTicket(e));
        }

        private readonly DisposalContext _disposal = new(true);

        /// <summary>
        /// Only allowed before the adapter exists. Endpoints are added to the set, but if EndPoints
        /// was already read, its cached array does not include them.
        /// </summary>
        public void Bind(INetworkAdapter adapter, params string[] endpoints)
        {
            if (_adapter.IsValueCreated)
            {
                throw new InvalidOperationException("E4776-15: adapter was already created.");
            }

            _givenadapter = adapter;

            foreach (var p in endpoints)
            {
                _givenendpoints.Add(p);
            }
        }

        /// <summary>
        /// Every call for the same qualified user name reuses one ticket entry, so all of them
        /// await one authentication made with the certificate of the first call.
        /// </summary>
        public async Task<IContingentAccessTicket> GetTicket(X509Certificate2 credential)
        {
            var username = credential.GetQualifiedUserName();
            var entry = GetTicketEntry(username, credential);
            var result = await entry.Ticket;

            return result;
        }

        /// <summary>
        /// Each call returns a new client, but all of them share the one started node.
        /// </summary>
        public async Task<ICUBE4365Client> GetClient(X509Certificate2 credential)
        {
            var node = await ClientNode;
            var result = new CubeContingentClient(node, credential);

            return result;
        }

        /// <summary>
        /// These interface members block on Result until the task finishes, and a failure comes
        /// back wrapped in an AggregateException.
        /// </summary>
        INetworkAdapter
        IContingentEntry.Adapter => Adapter.Result;

        IContingentManifest
        IContingentEntry.Manifest => Manifest.Result;

        Task<IContingentManifest> IContingentEntry.GetManifestAsync() => Manifest;

        Task<IContingentSimulator> IContingentEntry.GetSimulatorAsync() => Simulator;

        Task<IContingentClientNode>
        IContingentEntry.GetNode() => ClientNode;

        public void SetSimulator(object simulatorinstance)
        {
            if (_simulator.IsValueCreated)
            {
                throw new InvalidOperationException("E5209-09: simulator instance was already created.");
            }

            _givensimulator = simulatorinstance;
        }

        /// <summary>
        /// Without a certificate no entry is created, so a user name not yet seen returns null.
        /// </summary>
        private ContingentTicketEntry GetTicketEntry(string username, X509Certificate2 cert = null)
        {
            ContingentTicketEntry result;

            lock (_tickets)
            {
                if (!_tickets.TryGetValue(username, out result) && cert != null)
                {
                    result = new ContingentTicketEntry(this, cert, username);
                    _tickets.Add(username, result);

                    Trace(true, LogSeverity.Debug, "M5235-13: CUBE contingent client ticket entry [" + result + "] created.");
                }
            }

            return result;
        }

        private ContingentTokenEntry GetTokenEntry(IContingentAccessTicket ticket, NetworkAddress address)
        {
            // Throws ApplicationException with the default message when the ticket has no
            // certificate, since the token entry takes its certificate from the ticket.
            Check(ticket.ClientCertificate != null);

            // A ticket key of ABC in Base32 with SAddress node1 gives the key ABC@node1.
            var key = ticket.TicketKey.ToBase32() + "@" + address.SAddress;
            ContingentTokenEntry result = null;

            lock (_tokens)
            {
                if (!_tokens.TryGetValue(key, out result))
                {
                    result = new ContingentTokenEntry(this, ticket, address);
                    _tokens.Add(key, result);
                }
            }

            return result;
        }
    }
}
