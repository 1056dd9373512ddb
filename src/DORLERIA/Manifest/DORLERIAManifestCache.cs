/*
 * Maps path segment sequences to manifest sources and to cached manifest entries, each held in a
 * tree keyed by path. Setup registers sources with RegisterSource. GetEntry picks the source with
 * the longest registered prefix of the requested path, creates at most one entry per path under a
 * lock, and awaits that entry's population outside the lock. Invalidate drops cached entries so
 * that the next GetEntry builds fresh ones. Sources and entries are guarded by separate locks, and
 * no method holds both at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Extensions;

using Common;

namespace DORLERIA.Manifest
{
    public class DORLERIAManifestCache : IManifestCache
    {
        /// <summary>
        /// Guards _entries only; _sources is locked on its own instance instead.
        /// </summary>
        private readonly object _syncroot;

        public DORLERIAManifestCache(IServiceProvider parent)
        {
            this.Parent = parent;
            this._syncroot = new object();
            this._sources = new Common.Tree<IManifestSource>();
            this._entries = new Common.Tree<ManifestEntry>();
        }

        public IServiceProvider Parent { get; }

        public override string ToString() => GetType().Name;

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIAManifestVerboseTraceFlag));

        /// <summary>
        /// Because of Conditional, calls and their argument expressions are compiled away in
        /// non-DEBUG builds, including the string concatenations at the call sites.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.Create(LogSeverity.Trace)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        //api for master cache

        internal IManifestSource GetSource(IEnumerable<string> argument)
        {
            var path = argument.ToArray();
            IManifestSource selectedSource = null;

            lock (_sources)
            {
                // Longest-prefix search: for ["a","b","c"] it tries a/b/c, then a/b, then a, and
                // finally the empty prefix. A source registered at the root therefore acts as a
                // fallback, and the result is null if nothing matches.
                for (var i = path.Length; i >= 0; i--)
                {
                    var source = this._sources.Get(path.Take(i));

                    if (source != null)
                    {
                        selectedSource = source;
                        break;
                    }
                }
            }

            return selectedSource;
        }

        object IServiceProvider.GetService(Type stype) => this.Parent?.GetService(stype);
        
        //api for Manifest Consumers
        
        public async Task<IManifestEntry> GetEntry(IEnumerable<string> path)
        {
            // The source is resolved before the entry lock is taken, so an unregistered path
            // throws without caching anything.
            var source = this.GetSource(path) ?? throw new FileNotFoundException("E4431-02: manifest source not registered for path " + path.ToRootedPath().Quote() + ".");
            ManifestEntry result;

            // Concurrent callers for the same path get the same entry object and so share one
            // population task.
            lock (_syncroot)
            {
                var entry = _entries.Get(path);

                if (entry != null)
                {
                    result = entry;
                }
                else
                {
                    this.Trace(Verbose, "M4431-04: DORLERIA manifest " + path.ToRootedPath().Quote() + " create entry ...");

                    result = new ManifestEntry(this, source, path);
                    this._entries.Set(path, result);
                }
            }

            // Awaited outside the lock so that slow population doesn't block other paths. A failed
            // population rethrows here for every caller, and keeps doing so, because the faulted
            // task stays cached in the entry until the path is invalidated.
            await result.IsReady();

            return result;
        }
        
        public void Invalidate(IEnumerable<string> path, bool recurse)
        {
            IEnumerable<ManifestEntry> discards;

            lock (_syncroot)
            {
                if (recurse)
                {
                    // ToList materializes the descendants before Clear removes them from the tree.
                    // OfType also drops tree nodes whose value is null.
                    discards = this._entries.SelfAndDescendants(path).Select(t => t.Value).OfType<ManifestEntry>().ToList();
                    this._entries.Clear(path);
                }
                else
                {
                    var single = _entries.Get(path);

                    if (single != null)
                        discards = new[] { single };
                    else
                        discards = new ManifestEntry[0];
                }

                // Empties the slot at the path itself in both modes, so the next GetEntry creates
                // a new entry.
                this._entries.Set(path, null);

                if (discards.Any())
                    this.Trace(Verbose, "M4431-08: manifest " + path.ToRootedPath().Quote() + " invalidated " + discards.Count() + " item(s).");
            }

            if (discards.Any())
            {
                this.Trace(Verbose, "M4624-01: manifest " + path.ToRootedPath().Quote() + " discarding " + discards.Count() + " items ...");

                // Runs after the lock is released. Discard only flags the entry, so callers still
                // holding it keep reading its old result.
                foreach (var item in discards)
                {
                    item.Discard();
                }
            }
        }

        //api for setup

        public void RegisterSource(IManifestSource source, IEnumerable<string> path = null)
        {
            lock (_sources)
            {
                this._sources.Set(path, source);
            }
        }

        //registries

        private readonly Common.Tree<IManifestSource> _sources;
        private readonly Common.Tree<ManifestEntry> _entries;
    }

    public static class IManifestCacheExtensions
    {
        public static Task<IManifestEntry> GetSearchEntry(this IManifestCache cache, byte[] contentkey)
        {
            // Entries for content keys live under the ~ segment, named by the Base32 text of the
            // key.
            return cache.GetEntry(new[] { "~", contentkey.ToBase32() });
        }
        public static Task<IManifestEntry> GetContactEntry(this IManifestCache cache, string username)
        {
            return cache.GetEntry(PathBuilder.Parse("@/contacts/" + username));
        }
    }
}
