/*
 * Handles route-add commands on the state machine. The protocol derives a key; a new key gets a
 * new listener and a known key reuses the existing one. The listener is then pointed at the
 * destination, given its idle timeout and enabled. Any failure is handed back to the waiting
 * caller through Complete.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using System;
using System.Collections.Generic;
using CaSession = Communication.Server.FrontendProxy.Abstract.Session;

namespace Communication.Server.FrontendProxy.Implementation
{
    public abstract class FrontendProxy02Routes : FrontendProxy01State
    {
        /// <summary>
        /// Only the route-add handler touches this, so no lock is taken.
        /// </summary>
        private readonly Dictionary<string, Listener> _listeners;

        public FrontendProxy02Routes()
        {
            _listeners = new Dictionary<string, Listener>();
            AddHandler<RouteAddEvent>(ProcessRouteAdd);
        }

        private void ProcessRouteAdd(RouteAddEvent e)
        {
            Exception s = null;
            try
            {
                EnsureActive();
                string key = e.Protocol.DeriveListenerKey(e.Listener);
                if (!_listeners.TryGetValue(key, out Listener listener))
                {
                    listener = CreateListener(e);
                    _listeners.Add(key, listener);
                    Trace($"listener {key} => {listener}");
                }
                listener.SetDestination(e.Destination);
                listener.SetIdleTimeout(e.IdleTimeout);
                listener.Enabled = true;
            }
            catch (Exception error)
            {
                Warning($"W2492-05: FPROXY route adding error:\n{error.ToSummaryString()}");
                s = error;
            }
            e.Complete(s);
        }

        private Listener CreateListener(RouteAddEvent e)
        {
            Listener result;
            result = e.Protocol.CreateListener(new ProxyListenerParameters { Proxy = this, Receiver = e.Listener, Identity = e.Identity });
            return result;
        }
    }
}
