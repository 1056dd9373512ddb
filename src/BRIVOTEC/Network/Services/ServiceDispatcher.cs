/*
 * Routes each message to the first registered service node whose selector accepts it, and
 * otherwise falls back to the inherited ServiceResolver handling. A node registers with a selector
 * predicate, registering again replaces that selector, and registering with a null selector
 * removes the node. Every access to the registry takes a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Network.Abstract;
using static System.Diagnostics.Debug;

namespace BRIVOTEC.Network.Services
{
    /// <summary>
    /// Dispatches messages to registered service nodes, falling back to <see cref="ServiceResolver"/>.
    /// </summary>
    internal class ServiceDispatcher : ServiceResolver, IServiceDispatcher
    {
        private readonly Dictionary<INetworkNode, ServiceEntry> _services;

        public ServiceDispatcher(INetworkAdapter adapter)
            : base(adapter)
        {
            _services = new Dictionary<INetworkNode, ServiceEntry>();
        }

        public IEnumerable<INetworkNode> GetServiceNodes()
        {
            lock (_services)
                return _services.Values.Select(e => e.Node).ToList();
        }

        /// <summary>
        /// A null selector removes a known node and is ignored for an unknown one; a non-null
        /// selector adds the node or replaces its entry.
        /// </summary>
        public void RegisterService(INetworkNode node, Func<Message, bool> selector)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(node, out var e))
                {
                    if (selector != null)
                        _services.Add(node, new ServiceEntry(node, selector));
                }
                else
                {
                    if (selector != null)
                        _services[node] = new ServiceEntry(node, selector);
                    else
                        _services.Remove(node);
                }
            }
        }

        public void UnRegisterService(INetworkNode node)
        {
            RegisterService(node, null);
        }

        /// <summary>
        /// Selectors run while the lock is held. When several match, the winner follows the
        /// dictionary's enumeration order, which is unspecified; null means no service matched.
        /// </summary>
        public INetworkNode QueryService(Message message)
        {
            lock (_services)
                return _services.Values.Where(s => s.Selector(message)).Select(s => s.Node).FirstOrDefault();
        }

        #region Override transaction service

        public override IEnumerable<Message> Transact(Message message)
        {
            var service = QueryService(message);
            return service == null ? base.Transact(message) : service.Transact(message);
        }

        #endregion

        private class ServiceEntry
        {
            public INetworkNode Node { get; }

            public Func<Message, bool> Selector { get; }

            public ServiceEntry(INetworkNode node, Func<Message, bool> selector)
            {
                Node = node;
                Selector = selector;
            }

        }
    }
}
