/*
 * Runs a TCP network adapter. Bind requests open listeners, start outgoing connectors or add NRT
 * routes, and RoutingPull and RoutingPush exchange routing rules with peers. Listener starts,
 * accepted clients, availability changes and connector listings arrive as queued events and are
 * handled during the adapter's event processing, which ConnectorInstall asserts. Connectors are
 * stored under a "tcp:" plus endpoint key, guarded by SyncRoot, and marked pending until they
 * connect or close; a closed connector is removed and disposed. The local address and connection
 * manager are created lazily on first use, and stopping the adapter stops every listener and
 * disposes the collected connectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common;
using Common.Logging;
using Common.Stateful;
using BRIVOTEC.Converters;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Connections;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Routing;

namespace BRIVOTEC.Network.Sockets
{
    public class LocalNetworkAdapter:NetworkAdapter,INetworkAdapterRouting
    {
        /// <summary>
        /// Address given through the LocalAddress setter; it can no longer be changed once
        /// _localaddress has been evaluated.
        /// </summary>
        private NetworkAddress      _givenlna;
        /// <summary>
        /// Network name used to compute the address when no address was given; it is read only when
        /// _localaddress is first evaluated.
        /// </summary>
        private string              _givennetworkname;
        /// <summary>
        /// Evaluated on first read by ValidateLocalAddress, which fixes the address for the rest of
        /// the adapter's life.
        /// </summary>
        private readonly Lazy<NetworkAddress>       _localaddress;
        private readonly Lazy<IConnectionManager>   _connectionmanager;
        /// <summary>
        /// Listeners keyed by "tcp:" plus endpoint, so a second bind of the same endpoint is
        /// ignored.
        /// </summary>
        private readonly Dictionary<string,Listener>    _listeners;
        /// <summary>
        /// At most one connector per GetEndPointKey value; ConnectorInstall and
        /// OnConnectorStateChanged change it only under SyncRoot.
        /// </summary>
        private readonly Dictionary<string,IConnector>  _connectors;
        /// <summary>
        /// Connectors that were started but are not yet connected or closed; IsConnectionPending is
        /// true while this set is not empty.
        /// </summary>
        private readonly HashSet<IConnector>            _pendingconnectors;
        public override NetworkAddress LocalAddress
        {
            get => _localaddress.Value; 
            set => SetLocalAddress(value);
        }
        public override string NetworkName
        {
            // Reading the name evaluates the local address, so a name set afterwards through
            // SetNetworkName no longer affects the address.
            get => LocalAddress.NetworkName;
            set => SetNetworkName(value);
        }

        private void SetNetworkName(string value)
        {
            _givennetworkname = value;
        }

        public sealed override IEnumerable<IConnector> Connections => GetConnectors();

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while connectors are
        /// added or removed.
        /// </summary>
        private IEnumerable<IConnector> GetConnectors()
        {
            lock(SyncRoot)
            {
                return _connectors.Values.ToArray();
            }
        }
        protected override IConnectionManager CM => _connectionmanager.Value;
        protected override bool IsConnectionPending => 0 < _pendingconnectors.Count;

        /// <summary>
        /// Only sets up lazy values and event handlers; no address is allocated and no socket is
        /// opened until first use or a bind.
        /// </summary>
        public LocalNetworkAdapter()
        {
            _localaddress = new Lazy<NetworkAddress>(ValidateLocalAddress);
            _connectionmanager = new Lazy<IConnectionManager>(ValidateConnectionManager);
            _connectors = new Dictionary<string, IConnector>();
            _listeners = new Dictionary<string, Listener>();
            _pendingconnectors = new HashSet<IConnector>();
            AddHandler<ListenerStartEvent>(ProcessListenerStart);
            AddHandler<ListenerAcceptedEvent>(ProcessListenerAccepted);
            AddHandler<ConnectionStateChangedEvent>(ProcessConnectionStateChanged);
            AddHandler<ConnectorListingEvent>(ProcessConnectorListing);
        }

        /// <summary>
        /// Throws once the address has been read, because the lazy value would otherwise silently
        /// ignore the new address.
        /// </summary>
        private void SetLocalAddress(NetworkAddress value)
        {
            if (_localaddress.IsValueCreated)
            {
                throw new InvalidOperationException("E5082-17: local address already evaluated.");
            }
            _givenlna = value;
        }

        /// <summary>
        /// Chooses by priority: a given address first, then one computed from a given network name,
        /// then a newly allocated one tagged with Tag, or "N" when Tag is null.
        /// </summary>
        private NetworkAddress ValidateLocalAddress()
        {
            NetworkAddress  a;

            if(_givenlna!=null)
            {
                a = _givenlna;
            }
            else if(_givennetworkname!=null)
            {
                a = NetworkAddressManager.ComputeAddress(_givennetworkname);
            }
            else
            {
                a = NetworkAddressManager.AllocateAddress(Tag??"N");
            }
            Trace(ShowVerbose, "M3972-08: using adapter address "+a?.ToString()+" "+NetworkAddressConverter.ToDisplayString(a));
            return a;
        }

        private IConnectionManager ValidateConnectionManager()
        {
            ConnectionManager   m = new ConnectionManager();

            // Each availability change is queued as an event, so ProcessConnectionStateChanged
            // updates NRT during the adapter's event processing.
            m.AvailabilityChanged += (sender, args)=>QueueEvent<ConnectionStateChangedEvent>(
                new ConnectionStateChangedEvent(args.Address,args.IsAvailable));
            return m;
        }

        /// <summary>
        /// Dispatches on the argument's type: IPEndPoint, IConnector, ServiceEndpointDescriptor, or
        /// a string parsed as "host:port". Whatever the specific handler does not take is passed to
        /// the base handler.
        /// </summary>
        protected override bool BindHandler(BindEvent e)
        {
            bool    handled = false;

            if(e.Argument is IPEndPoint)
            {
                handled = BindIPEndPoint(e.Action,(IPEndPoint)e.Argument);
            }
            else if(e.Argument is IConnector)
            {
                handled = BindConnector(e.Action,(IConnector)e.Argument);
            }
            else if(e.Argument is ServiceEndpointDescriptor)
            {
                handled = BindServiceEndpointDescriptor(e.Action,(ServiceEndpointDescriptor)e.Argument);
            }
            else if (e.Argument is string)
            {
                IPEndPoint  parsedep;

                if(TryParseIPEndPoint((string)e.Argument,out parsedep))
                {
                    handled = BindIPEndPoint(e.Action,parsedep);
                }
                else
                {
                    Warning(true,"W5204-03: CUBE.NET bind argument "+((string)e.Argument).Quote()+" was not accepted.");
                }
            }
            if(!handled)
            {
                base.BindHandler(e);
            }
            return false;
        }
 

        /// <summary>
        /// Starts each listener bound before the adapter became ready; BindListener also queues a
        /// start, and RawListener ignores a second start.
        /// </summary>
        protected override void OnEnterReady()
        {
            base.OnEnterReady();
            foreach(Listener l in _listeners.Values)
            {
                QueueEvent<ListenerStartEvent>(new ListenerStartEvent(l));
            }
        }

        protected override bool OnEnterStopping()
        {
            DisposalContext cleaner = new DisposalContext(true);

            // Listeners are stopped first so no new clients are accepted while connectors are
            // gathered; the finally disposes whatever was collected, even if a Stop throws.
            try
            {
                foreach(Listener l in _listeners.Values)
                {
                    l.Stop();
                }
                // Collected under the lock because closing connectors remove themselves from
                // _connectors in OnConnectorStateChanged.
                lock(SyncRoot)
                {
                    cleaner.AddDisposal(_connectors.Values);
                }
                cleaner.AddDisposal(CM.Connectors);
            }
            finally
            {
                cleaner.Dispose();
            }
            return base.OnEnterStopping();
        }

        /// <summary>
        /// A listener that fails to start, for example on a port already in use, is only reported
        /// as a warning.
        /// </summary>
        private void ProcessListenerStart(ListenerStartEvent e)
        {
            try
            {
                e.Listener.Start();
            }
            catch(Exception x)
            {
                Warning(true,"W4061-09: listener ["+e.Listener+"] error: "+x.Message,x);
            }
        }
        private void ProcessListenerAccepted(ListenerAcceptedEvent e)
        {
            Accept(e.Listener,e.C);
        }

        /// <summary>
        /// Completes the waitable event with a snapshot taken during event processing, which the
        /// waiting caller then reads from Result.
        /// </summary>
        private void ProcessConnectorListing(ConnectorListingEvent e)
        {
            e.Result = _connectors.Values.ToArray();
            ((WaitableEvent)e).Complete(null);
        }
        /// <summary>
        /// Records the adapter's availability for the address in NRT, then signals a connection
        /// change.
        /// </summary>
        private void ProcessConnectionStateChanged(ConnectionStateChangedEvent e)
        {
            NRT.SetAdapterStatus(e.Address,e.IsAvailable);
            TriggerConnectionChange();
        }
        /// <summary>
        /// Exports entries changed since notbefore with metric 0 or less, each raised by one hop in
        /// RoutingRuleCreate; an entry with metric 0 is advertised with metric 1.
        /// </summary>
        public IEnumerable<RoutingRule> RoutingPull(DateTime notbefore)
        {
            return NRT.ReadEntries(notbefore,int.MaxValue,r=>r.Metric<=0).Select(RoutingRuleCreate);
        }

        /// <summary>
        /// Imports rules from the adapter at address. A positive metric adds a route through that
        /// adapter with the same metric and creates the entry if needed; a metric of 0 or less
        /// marks that adapter unavailable on an existing entry and creates none.
        /// </summary>
        public void RoutingPush(NetworkAddress address, RoutingRule[] routes)
        {
            foreach(RoutingRule r in routes)
            {
                if(0<r.Metric)
                {
                    RemoteAdapterRoute  ra = new RemoteAdapterRoute(address,r.Metric);
                    LogicalEntry        e = NRT.GetEntry(r.Destination,createif:true);
                    e.AddRoute(ra);
                }
                else
                {
                    NRT.GetEntry(r.Destination,createif:false)?.SetAdapterStatus(address,false);
                }
            }
        }

        /// <summary>
        /// Adds one hop to the entry's metric, so the receiver sees the destination one step
        /// further away.
        /// </summary>
        RoutingRule RoutingRuleCreate(LogicalEntry e)
        {
            RoutingRule r = new RoutingRule();

            r.Timestamp = e.LastModified;
            r.Destination = e.DestinationAddress;
            r.Metric = e.Metric + 1;
            return r;
        }
        /// <summary>
        /// Overridable factories; the defaults create plain TCP listeners and connectors.
        /// </summary>
        protected virtual Listener CreateListener(IPEndPoint ep,bool raw)
        {
            return new RawListener(this,ep,raw);
        }
        protected virtual IConnector CreateOutgoingConnector(IPEndPoint ep)
        {
            return new RawOutgoingConnector(this,ep);
        }
        /// <summary>
        /// With these defaults a protected listener's client makes this throw, and Accept then
        /// closes the client.
        /// </summary>
        protected virtual IConnector CreateIncomingConnector(TcpClient c,bool secure)
        {
            if(!secure) return new RawIncomingConnector(this,c);
            throw new NotSupportedException("E4867-09: adapter [" + this + "] does not provide secure connections.");
        }


        /// <summary>
        /// Installs at most one connector per key. The factory runs inside the lock only when the
        /// key is absent, and Start is called after the lock is released; for a duplicate key c
        /// stays null, so nothing is created or started.
        /// </summary>
        private void ConnectorInstall(string key,Func<IConnector> factory)
        {
            IConnector c = null;

            BRIVOTEC.Diagnostics.DebugVerifier.Assert(IsProcessing);
            lock(SyncRoot)
            {
                if(!_connectors.ContainsKey(key))
                {
                    c = factory();
                    _connectors.Add(key,c);
                    Trace(ShowConnection,"M4061-13: connector "+key.Quote()+" ["+c+"] added, starting ...");
                    // Subscribed and marked pending before Start, so state changes raised by Start
                    // reach OnConnectorStateChanged.
                    c.StateChanged += OnConnectorStateChanged;
                    ConnectorSetPending(c,ispending:true);
                }
            }
            if(c!=null)
            {
                c.Start();
            }
        }

        private void ConnectorSetPending(IConnector connector,bool ispending)
        {
            lock(SyncRoot)
            {
                if(ispending)
                {
                    _pendingconnectors.Add(connector);
                }
                else
                {
                    _pendingconnectors.Remove(connector);
                }
            }
        }

        /// <summary>
        /// On every state change the connector is registered with CM. A closed connector is
        /// unmarked as pending, removed from _connectors and disposed; a connected one is only
        /// unmarked as pending.
        /// </summary>
        private void OnConnectorStateChanged(object sender, EventArgs e)
        {
            IConnector  connector = sender as IConnector;

            if(connector!=null)
            {
                CM.Register(connector);
                if(connector.IsClosed)
                {
                    ConnectorSetPending(connector,ispending:false);
                    // The key is rebuilt from the remote endpoint in the same "tcp:" plus endpoint
                    // form used when the connector was installed.
                    IPEndPoint ep = connector.RemoteEP as IPEndPoint;
                    if(ep!=null)
                    {
                        lock(SyncRoot)
                        {
                            _connectors.Remove(GetEndPointKey(ep));
                        }
                    }
                    else
                    {
                        Warning("W4061-14: connector endpoint expected.");
                    }
                    // Disposal is queued to a worker, so the connector is not disposed from inside
                    // its own StateChanged notification.
                    DeferredCompletionWorker.Instance.QueueWork(()=>connector.Dispose());
                }
                else if (connector.IsConnected)
                {
                     // remove pending state
                    ConnectorSetPending(connector,ispending:false);
                }
            }
        }

        /// <summary>
        /// For the default scope, the base bindings are extended with the publication endpoints
        /// reported by CM.
        /// </summary>
        protected override IEnumerable<AdapterData> AdapterBindingQuery(BindScope scope)
        {
            List<AdapterData>  p = base.AdapterBindingQuery(scope).ToList();

            if(BindScope.Default==scope)
            {
                p.AddRange(CM.QueryPublicationEndpoints());
            }
            return p;
        }

        /// <summary>
        /// Yields each listener's URI; for RawListener that is "tcp:" plus its endpoint.
        /// </summary>
        protected sealed override IEnumerable<string> GetListenerEndpoints()
        {
            BRIVOTEC.Diagnostics.DebugVerifier.Assert(IsProcessing);
            foreach(Listener l in _listeners.Values)
            {
                yield return l.URI;
            }
        }

        /// <summary>
        /// Bind opens a protected listener, BindRaw an unprotected one, and Connect starts an
        /// outgoing connector; every other action throws, so this returns true whenever it returns.
        /// </summary>
        private bool BindIPEndPoint(BindAction action,IPEndPoint ep)
        {
            switch(action)
            {
            case BindAction.Bind:
            case BindAction.BindRaw:
                BindListener(ep,raw:(BindAction.BindRaw==action));
                break;
            case BindAction.Connect:
                BindConnect(ep);
                break;
            default:
                throw new NotSupportedException("E3924-04: network adapter action ["+action.ToString()+"] was not supported for endpoint ["+ep+"].");
            }
            return true;
        }
        private bool BindConnector(BindAction action,IConnector connector)
        {
            bool    handled = false;

            switch(action)
            {
            case BindAction.RouteInsert:
                BindAdapterRouteInsert(connector);
                handled = true;
                break;
            }
            return handled;
        }

        /// <summary>
        /// Makes the connector's remote adapter directly reachable, at metric 1, through a route in
        /// the NRT entry for that adapter's own address.
        /// </summary>
        private void BindAdapterRouteInsert(IConnector connector)
        {
            NetworkAddress              ra = connector.RemoteAddress;
            BRIVOTEC.Diagnostics.DebugVerifier.Assert(ra!=null);
            RemoteAdapterRoute  rar = new RemoteAdapterRoute(ra,1);
            LogicalEntry        le = NRT.GetEntry(ra,true);
            
            le.AddRoute(rar);
        }

        private void BindListener(IPEndPoint ep,bool raw)
        {
            string      key = "tcp:"+ep.ToString();

            if(!_listeners.ContainsKey(key))
            {
                Listener    rl;
                
                rl = CreateListener(ep,raw);
                _listeners.Add(key,rl);
                QueueEvent<ListenerStartEvent>(new ListenerStartEvent(rl));
            }
        }
        private void BindConnect(IPEndPoint ep)
        {
            ConnectorInstall(GetEndPointKey(ep),()=>CreateOutgoingConnector(ep));
        }
        /// <summary>
        /// For Bind, each adapter binding of the service adds a route with metric 2 toward the
        /// service address; other actions are left to the base handler.
        /// </summary>
        private bool BindServiceEndpointDescriptor(BindAction action,ServiceEndpointDescriptor sep)
        {
            bool    handled = false;
            
            if(BindAction.Bind==action)
            {
                foreach(AdapterData d in sep.Bindings)
                {
                    ILogicalRoute   logicalroute = new RemoteAdapterRoute(d.AdapterAddress,2);

                    NRT.GetEntry(sep.ServiceAddress,createif:true).AddRoute(logicalroute);
                }
                handled = true;
            }
            return handled;
        }

        /// <summary>
        /// used becomes true only when the factory runs and returns a connector. If the key already
        /// exists or the factory throws, the finally closes the TcpClient so its socket is not left
        /// open.
        /// </summary>
        private void Accept(Listener listener,TcpClient c)
        {
            string      key = "tcp:"+c.Client.RemoteEndPoint;
            bool        used = false;

            try
            {
                ConnectorInstall(key,()=>
                {
                    IConnector n = CreateIncomingConnector(c,listener.IsProtected);
                    used = true;
                    return n;
                });
            }
            finally
            {
                if(!used)
                {
                    c.Close();
                }
            }
        }
        private string GetEndPointKey(IPEndPoint ep)=>("tcp:"+ep.ToString());

        private bool TryParseIPEndPoint(string argument,out IPEndPoint tep)
        {
            string[]    e = argument.Split(':');
            string      host = e.FirstOrDefault();
            string      ports = e.Skip(1).FirstOrDefault();
            int         port;

            tep = null;
            if(int.TryParse(ports,out port))
            {
                IPAddress   ip;

                if(IPAddress.TryParse(host,out ip))
                {
                    tep = new IPEndPoint(ip,port);
                }
                else if(NameValidation.ValidateHostName(host))
                {
                    tep = TryResolveDnsName(host,port);
                }
            }
            return tep != null;
        }
        /// <summary>
        /// Uses the first address DNS returns; a SocketException during lookup, or an empty result,
        /// gives null and a warning.
        /// </summary>
        private IPEndPoint TryResolveDnsName(string host,int port)
        {
            IPEndPoint  r = null;
            IPAddress   a;

            try
            {
                a = Dns.GetHostAddresses(host).FirstOrDefault();
            }
            catch(SocketException)
            {
                a = null;
            }
            if(a!=null)
            {
                r = new IPEndPoint(a,port);
            }
            if(r==null)
            {
                Warning(true,"W5204-04: DNS name "+host.Quote()+" unresolved.");
            }
            return r;
        }

        /// <summary>
        /// Queued so the listener is started during the adapter's event processing.
        /// </summary>
        private class ListenerStartEvent:StatefulObject.EventBase
        {
            public Listener Listener{get;}

            public ListenerStartEvent(Listener listener)
            {
                Listener = listener;
            }
        }

        /// <summary>
        /// Carries a client accepted on a listener callback thread over to the adapter's event
        /// processing.
        /// </summary>
        private class ListenerAcceptedEvent:StatefulObject.EventBase
        {
            public TcpClient    C{get;}
            public Listener     Listener{get;}

            public ListenerAcceptedEvent(Listener listener,TcpClient client)
            {
                Listener = listener;
                C = client;
            }
        }

        /// <summary>
        /// Availability change raised by the connection manager, applied to NRT by
        /// ProcessConnectionStateChanged.
        /// </summary>
        private class ConnectionStateChangedEvent:StatefulObject.EventBase
        {
            public NetworkAddress   Address{get;}
            public bool             IsAvailable{get;}

            public ConnectionStateChangedEvent(NetworkAddress address,bool isavailable)
            {
                Address = address;
                IsAvailable = isavailable;
            }
        }

        /// <summary>
        /// Waitable event whose Result is filled by ProcessConnectorListing before the event is
        /// completed.
        /// </summary>
        private class ConnectorListingEvent:StatefulObject.WaitableEventBase
        {
            public IConnector[] Result;

            public ConnectorListingEvent()
            {
            }
        }

        /// <summary>
        /// Base for listeners owned by an adapter; IsProtected decides whether an accepted client
        /// needs a secure connector.
        /// </summary>
        protected abstract class Listener
        {
            public abstract bool IsProtected{get;}
            public abstract void Start();
            public abstract void Stop();
            public bool                 IsEnabled{get;private set;}
            public LocalNetworkAdapter  Parent{get;}
            public virtual string       URI => null;

            public Listener(LocalNetworkAdapter parent)
            {
                Parent = parent;
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs an accept loop on a TcpListener. Each accepted client is queued to the parent
        /// adapter, and then the next accept is begun.
        /// </summary>
        private class RawListener:Listener
        {
            public IPEndPoint       EP{get;}
            public TcpListener      L{get;}
            public override bool    IsProtected{get;}
            public override string  URI => "tcp:"+EP?.ToString();
            private bool            WasStarted{get;set;}

            public RawListener(LocalNetworkAdapter parent,IPEndPoint ep,bool raw):base(parent)
            {
                EP = ep;
                L = new TcpListener(EP);
                // A raw bind gives an unprotected listener.
                IsProtected = !raw;
            }
            protected bool Verbose => false;

            public override string ToString()=>GetType().Name+"("+EP?.ToString()+")";

            /// <summary>
            /// WasStarted makes the repeated starts from OnEnterReady and BindListener harmless.
            /// </summary>
            public override void Start()
            {
                if(!WasStarted)
                {
                    L.Start();
                    WasStarted = true;
                    Parent.Trace(Verbose,"M3965-05: listener "+EP?.ToString()+" start ...");
                    AcceptStart();
                }
            }
            /// <summary>
            /// The TcpListener is stopped even if it was never started; clearing WasStarted lets
            /// Start open it again.
            /// </summary>
            public override void Stop()
            {
                L.Stop();
                if(WasStarted)
                {
                    WasStarted = false;
                    Parent.Trace(Verbose,"M4033-11: listener "+EP?.ToString()+" stopped.");
                }
            }
            private void AcceptStart()
            {
                L.BeginAcceptTcpClient(AcceptCompleted,null);
            }
            /// <summary>
            /// Stopping the listener ends the pending accept with ObjectDisposedException, which is
            /// ignored. Any other failure is logged. In both cases AcceptStart is not called again,
            /// so the accept loop ends.
            /// </summary>
            private void AcceptCompleted(IAsyncResult ar)
            {
                try
                {
                    TcpClient   c = L.EndAcceptTcpClient(ar);

                    Parent.QueueEvent<ListenerAcceptedEvent>(new ListenerAcceptedEvent(this,c));
                    AcceptStart();
                }
                catch(ObjectDisposedException)
                {
                }
                catch(Exception e)
                {
                    Log.CreateWarning().WithHeader("W4033-12: listener accept failed ["+e.GetType().Name+"]:").WithExceptionData(e).Submit();
                }
            }
        }
    }
}
