/*
 * Adds service resolution, published endpoints and protected connections to the local adapter.
 * Entering the Ready state queues an SR_Start event, whose handler starts the lazily built
 * resolver. GetService exposes that resolver as the catalog or dispatcher. Publish binds record
 * URI text in a set that GetPublicEndpoints appends to the base list. Connectors are wrapped in
 * ProtectedSocketConnector whenever Security is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Common;
using Common.Stateful;

using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Services;

using IPEndPoint = System.Net.IPEndPoint;

namespace BRIVOTEC.Network.Sockets
{
    /// <summary>
    /// Represents the network adapter using the secure connection.
    /// </summary>
    /// <seealso cref="LocalNetworkAdapter" />
    public class InternetNetworkAdapter : LocalNetworkAdapter
    {
        #region Static service

        /// <summary>
        /// Event queued on entering Ready so that the resolver starts from the adapter's event
        /// processing rather than inside the state transition.
        /// </summary>
        class SR_Start : EventBase { }

        #endregion

        /// <summary>
        /// Built on first read of Resolver, so CreateServiceResolver reads LocalAddress at that
        /// point rather than in the constructor.
        /// </summary>
        private readonly Lazy<ServiceResolver> _resolver;
        /// <summary>
        /// Published endpoint texts, guarded by locking the set itself; adding the same text twice
        /// keeps one entry.
        /// </summary>
        private readonly HashSet<string> _uris;

        public bool EnableSecurity => true;

        /// <summary>
        /// Gets the resolver.
        /// </summary>
        public ServiceResolver Resolver => _resolver.Value;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternetNetworkAdapter"/> class.
        /// </summary>
        public InternetNetworkAdapter()
        {
            _uris = new HashSet<String>();
            _resolver = new Lazy<ServiceResolver>(CreateServiceResolver);

            AddHandler<SR_Start>(ProcessResolverStart);
        }

        public override string ToString() => "InternetAdapter" + (Tag != null ? "(" + Tag + ")" : null);

        /// <summary>
        /// Creates the service resolver.
        /// </summary>
        /// <returns></returns>
        private ServiceResolver CreateServiceResolver()
        {
            var rret = new ServiceDispatcher(this) { Tag = LocalAddress.ToPrintableString() };

            Trace(ShowConnection, $"M4062-09: service resolver [{rret}] created.");

            return rret;
        }

        /// <summary>
        /// Called when [enter state].
        /// </summary>
        /// <param name="snew">The new state.</param>
        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is NetworkAdapter.Ready)
            {
                // The handler checks State again, because the adapter may have left Ready before
                // the queued event is processed.
                QueueEvent(new SR_Start());
            }
        }

        /// <summary>
        /// Processes the resolver start.
        /// </summary>
        /// <param name="e">The e.</param>
        private void ProcessResolverStart(SR_Start e)
        {
            if (State is NetworkAdapter.Ready)
            {
                Resolver.Start();
            }
        }

        public override object GetService(Type stype)
        {
            object rret;
            if (stype == typeof(IServiceCatalog))
            {
                // Asking for either the catalog or the dispatcher creates the resolver if it does
                // not exist yet.
                rret = Resolver.Catalog;
            }
            else if (stype == typeof(IServiceDispatcher))
            {
                rret = Resolver;
            }
            else
            {
                rret = base.GetService(stype);
            }
            return rret;
        }

        /// <summary>
        /// Binds the handler.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns></returns>
        protected override bool BindHandler(NetworkAdapter.BindEvent e)
        {
            bool ok = false;
            bool rret = false;
            if (BindAction.Publish == e.Action)
            {
                string stext = e.Argument as string;
                if (stext != null)
                {
                    ok = BindPublishUri(stext);
                }
                else
                {
                    IPEndPoint ep = e.Argument as IPEndPoint;
                    if (ep != null)
                    {
                        ok = BindPublishIPEndpoint(ep);
                    }
                }
            }
            // Non-publish actions, unrecognised argument types and already-recorded texts all go
            // to the base handler, whose result is returned; a newly recorded text skips the base
            // and rret keeps its false value.
            if (!ok)
            {
                rret = base.BindHandler(e);
            }
            return rret;
        }

        private bool BindPublishIPEndpoint(IPEndPoint ep)
        {
            return BindPublishUri("tcp:" + ep);
        }

        /// <summary>
        /// Binds the publish URI.
        /// </summary>
        /// <param name="text">The text.</param>
        private bool BindPublishUri(String text)
        {
            bool rret;
            lock (_uris)
            {
                rret = _uris.Add(text);
                Trace(ShowVerbose, "U4030-05: adapter [" + this + "] public endpoint " + text.Quote() + " was added.");
            }
            return rret;
        }

        protected override IEnumerable<String> GetPublicEndpoints()
        {
            // The base list is copied first and the set is appended under its lock, so callers get
            // a snapshot unaffected by later binds.
            var rlst = base.GetPublicEndpoints().ToList();
            lock (_uris)
            {
                rlst.AddRange(_uris);
            }
            return rlst;
        }

        protected override IConnector CreateIncomingConnector(System.Net.Sockets.TcpClient c, bool secure)
        {
            if (secure)
            {
                // A secure incoming client needs Security; without it the connection is refused by
                // throwing.
                if (EnableSecurity && Security != null)
                {
                    return new ProtectedSocketConnector(this, Security, c);
                }
                throw new NotSupportedException("E4867-10: adapter security not enabled.");
            }
            return base.CreateIncomingConnector(c, secure);
        }

        protected override IConnector CreateOutgoingConnector(IPEndPoint ep)
        {
            // Outgoing connections, unlike incoming ones, fall back to the base connector without
            // error when Security is null.
            if (EnableSecurity && Security != null)
            {
                return new ProtectedSocketConnector(this, Security, ep);
            }
            return base.CreateOutgoingConnector(ep);
        }
    }
}
