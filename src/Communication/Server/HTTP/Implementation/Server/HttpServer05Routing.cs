/*
 * Keeps the server's table of path prefixes and their handlers, which is filled and read through
 * queued events, and picks the handler for a request URI by the longest matching prefix. Every
 * access to the list happens under a lock on the list itself.
 */
using Communication.Exceptions;
using Communication.Interfaces;
using Communication.Interfaces.HTTP;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Communication.Server.HTTP.Implementation.Server
{
    public abstract class HttpServer05Routing : HttpServer04Logging
    {
        private List<RoutingEntry> _routing;

        public HttpServer05Routing()
        {
            _routing = new List<RoutingEntry>();

            AddHandler<AddHandlerMappingEvent>(ProcessAddHandlerMapping);
            AddHandler<GetHandlerMappingsEvent>(ProcessGetHandlerMappings);
        }

        protected void ProcessAddHandlerMapping(AddHandlerMappingEvent e)
        {
            Exception error = null;

            var handler = e.Handler;
            var s = e.Path;

            try
            {
                // Sanity checks.
                            
                s = s?.Trim();

                // A null, empty or blank path maps to "/", and a missing leading slash is added,
                // so "api" becomes "/api".
                if (string.IsNullOrEmpty(s))
                {
                    s = "/";
                }

                if (!s.StartsWith("/"))
                {
                    s = "/" + s;
                }

                // Keep mappings ordered from the longest prefix to the shortest.
                lock (_routing)
                {
                    int i = 0;

                    // Stops at the first shorter prefix, so a new entry goes after existing ones
                    // of equal length. Inserting "/abc" into ["/api/v1", "/api", "/"] stops at
                    // index 2.
                    while (i < _routing.Count)
                    {
                        if (_routing[i].Prefix.Length < s.Length) break;
                        else i++;
                    }

                    var m = new RoutingEntry(s, handler);
                    _routing.Insert(i, m);
                }

                Trace("mapping: " + s.Quote() + " => [" + handler + "].");
            }
            catch (Exception exception)
            {
                error = exception;
            }

            // Completes with the caught exception, or with null on success, so a waiting caller
            // learns the outcome.
            e.Complete(error);
        }

        private void ProcessGetHandlerMappings(GetHandlerMappingsEvent e)
        {
            lock (_routing)
            {
                e.Results = _routing.Select((r) => new HttpHandlerMapping { Path = r.Prefix, HandlerType = r.RouteHandler.GetType() }).ToArray();
            }

            e.Complete();
        }

        protected IEnumerable<RoutingEntry> GetRoutingEntries()
        {
            lock (_routing)
            {
                // Returns a copy so callers can enumerate it without holding the lock.
                return _routing.ToList();
            }
        }

        internal IHttpHandlerWrapper GetHandler(HttpContextBase context, string uri)
        {
            RoutingEntry m;

            lock (_routing)
            {
                // Matching is plain string prefix, so "/apix" matches "/api". OrderByDescending is
                // stable, so among prefixes of equal length the earlier entry wins.
                m = _routing.Where((r) => uri.StartsWith(r.Prefix)).OrderByDescending((r) => r.Prefix.Length).FirstOrDefault();
            }

            var r = (m != null) ? WrapperFactory.Create(m.RouteHandler, context) : throw new UriNotMappedException(uri);

            return r;
        }
    }
}
