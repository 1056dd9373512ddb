/*
 * Resolves URI schemes to adapter-creating delegates through one shared Instance. RegisterDriver
 * stores one delegate per scheme, and CreateDriver looks up the scheme of the given URI and calls
 * that delegate with the URI and parameters. Both dictionary accesses hold a lock on it, so
 * registration and creation can run on different threads, but the delegate itself runs outside the
 * lock.
 */
using Common;
using MIF.Data;
using System;
using System.Collections.Generic;

namespace MIF.Monitor
{
    public class MIAdapterFactory
    {
        public static readonly MIAdapterFactory Instance = new MIAdapterFactory();
        public delegate IMIEnumerator AdapterFactory(Uri uri, MIAdapterParameters parameters);

        private readonly Dictionary<String, AdapterFactory> _factories;

        public MIAdapterFactory()
        {
            _factories = new Dictionary<string, AdapterFactory>();
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(LogSeverity.Trace)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        public void RegisterDriver(string scheme, AdapterFactory factory)
        {
            lock(_factories)
            {
                // Indexer assignment replaces any delegate already registered for the scheme
                // rather than throwing on a duplicate.
                _factories[scheme] = factory;
            }
        }

        public IMIEnumerator CreateDriver(Uri uri, MIAdapterParameters p)
        {
            AdapterFactory handler = null;

            lock(_factories)
            {
                // The lookup uses the URI's scheme as-is, with the dictionary's default
                // case-sensitive string comparison.
                _factories.TryGetValue(uri.Scheme, out handler);
            }

            if (handler == null)
            {
                throw new NotSupportedException("E4865-23: MI network scheme " + uri.Scheme.Quote() + " was not supported.");
            }

            // A null parameters object is replaced with a fresh default one, so delegates never
            // receive null.
            p = p ?? new MIAdapterParameters();
            IMIEnumerator d = handler(uri, p);
            return d;
        }
    }
}
