/*
 * Keeps a process-wide registry of monitoring sources and answers path queries by routing each one
 * to the framework itself or to one registered source. Register and UnRegister edit _entries, the
 * set of registered objects, under _syncroot and then rebuild _sources, the lookup by key, which
 * the dispatch path reads. A QueryEvent goes to ProcessQuery, and QueryDispatch chooses a reply by
 * the first path segment. Framework-level queries are answered at once, while source queries run
 * asynchronously and finish in QueryComplete. ManagementDomainID can be set only until it is first
 * read.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Reflection;
using System.Collections.Generic;

using Common;
using Common.Configuration;
using Common.Stateful;

using MIF.Abstract;
using MIF.Data;
using MIF.Data.RecordSets;
using MIF.Converters;
using System.Linq;

namespace MIF
{
    ///<summary>Monitoring and KPI framework.</summary>
    public class MIManager : MISourceBase
    {
        ///<summary>Access to singleton instance.</summary>
        public static MIManager Instance => _instance.Value;

        ///<summary>Gets or sets management domain identifier to be reported by monitoring data.</summary>
        public string ManagementDomainID { get => _mid.Value; set => SetMID(value); }

        ///<summary>Gets or sets the name of the program interface reported in the analytics data.</summary>
        public string ProgramName { get; set; }

        ///<summary>Gets or sets the name of the package reported by the application.</summary>
        public string ProgramPackage { get; set; }

        ///<summary>Programs version.</summary>
        public string ProgramVersion { get; set; }

        // Accessor for traversing collections, etc.
        public IEnumerable<string> Sources => GetSourceNames();

        ///<summary>Function dispatch processing, including analytics.</summary>
        private MIManager() :
            base()
        {
            // _entries maps each registered object to its entry, while _sources is rebuilt from it
            // so that queries can find an entry by its string key.
            _entries = new Dictionary<object, SourceEntry>();
            _sources = new Dictionary<string, SourceEntry>();
            // The domain identifier is resolved once, on first read, which fixes it and makes
            // later calls to SetMID throw.
            _mid = new Lazy<string>(ValidateMID);

            AddHandler<QueryEvent>(ProcessQuery);

            // Starts _sources in step with the empty _entries, so a lookup before any Register
            // finds nothing.
            RecomputeIndex();
        }

        ///<summary>Controls the logging of content messages.</summary>
        protected bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(MIManager));

        public override string ToString() => GetType().Name;

        protected void Trace(string message) => 
            Trace(ShowVerbose, message);

        /// <summary>
        /// Only writes a Report-level log line when the condition holds, with the manager's name
        /// padded to 30 characters as a header column.
        /// </summary>
        protected void Trace(bool condition, string message)
        {
            if (condition)
                Log.Create(LogSeverity.Report).WithHeader("[{0,-30}] {1}", this, message).Submit();
        }

        private void SetMID(string value)
        {
            // The stored value counts only while the lazy identifier is unevaluated; once
            // ManagementDomainID has been read, a new value is refused.
            if (!_mid.IsValueCreated)
                _givenmid = value;

            else throw new InvalidOperationException("E5180-12: management domain identifier was already evaluated.");
        }

        private string ValidateMID()
        {
            // Without an explicit value, the Windows domain of the current user is reported.
            var mid = _givenmid ?? Environment.UserDomainName;

            Trace(Verbose, $"M5180-13: using management domain {mid.Quote()}.");

            return mid;
        }

        ///<summary>Registers an object as a source.</summary>
        public void Register(object source, MISourceParameters parameters = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Only objects implementing IMISource are kept, so every entry can later be queried
            // through that interface.
            if (!(source is IMISource))
                throw new ArgumentException($"E4862-09: source [{source}] was not accepted.");

            SourceEntry entry;
            var modified = false;

            lock (_syncroot)
            {
                // Registering the same object twice keeps the first entry and only applies the new
                // parameters to it.
                if (!_entries.TryGetValue(source, out entry))
                {
                    entry = new SourceEntry(source);

                    _entries.Add(source, entry);

                    Trace($"M4093-05: MI manager component [{source}] added.");

                    modified = true;
                }

                // The index is rebuilt when the entry is new or its key or tags changed, because
                // the key decides where the entry sits in _sources.
                if (entry.ApplyParameters(parameters) || modified)
                    RecomputeIndex();
            }
        }

        ///<summary>Removes the association of the object with the source.</summary>
        public void UnRegister(object source)
        {
            // An object that was never registered is ignored, and the index is left alone.
            lock (_syncroot)
                if (_entries.Remove(source))
                {
                    Trace($"M4093-05: MI manager component [{source}] removed.");

                    RecomputeIndex();
                }
        }

        private void ProcessQuery(QueryEvent e)
        {
            var handled = false;
            Exception dispatchexception = null;

            try
            {
                // QueryDispatch returns true on every path that does not throw, so the event is
                // completed here only when dispatch threw, with that exception attached.
                handled = QueryDispatch(e);
            }
            catch (Exception exception)
            {
                Warning(true, $"W4861-04: dispatch failed: {exception.Message}", exception);

                dispatchexception = exception;
            }

            if (!handled)
                e.Complete(dispatchexception);
        }

        private void RecomputeIndex()
        {
            // Rebuilds the key index from scratch; when two entries share a key, the one
            // enumerated later takes the slot and the other cannot be reached by key.
            _sources.Clear();

            foreach (var entry in _entries.Values)
                _sources[entry.Key] = entry;
        }

        private bool QueryDispatch(QueryEvent e)
        {
            var query = new MIQueryAnalyzer(e.Parameters);

            Trace(ShowIO, $"M4109-03: MI ====> query  {query.Path.Quote()}", e.Parameters.ToDebugString());

            // In case we were called with just the base path
            // we are going to report the global framework properties

            if (query.NumberOfSegments==0)
            {
                e.Result = CreateResult().
                    WithRecordSet(GetProcessRS()).
                    WithRecordSet(GetCollectionRS());
                e.Complete();
            }
            else
            {
                // This here should dispatch based on the first name segment.

                var name = query.Names.First();
                // The nested query carries the remaining segments, so the source sees its own part
                // of the path.
                var next = query.CreateNestedQuery();

                switch (name)
                {
                    //
                    // Framework level properties
                    //
                    case "Sources":
                        e.Result = CreateResult().WithRecordSet(GetSourcesRS());
                        e.Complete();
                        break;

                    default:
                        SourceEntry entry;
                        bool found;

                        // Only the lookup is locked; the source query itself runs outside the
                        // lock.
                        lock (_syncroot)
                            found = _sources.TryGetValue(name, out entry);

                        if (found)
                        {
                            // The event is not completed here; it is finished in the continuation
                            // once the source's task ends.
                            QuerySource(entry, next)
                                .ContinueWith(t => QueryComplete(e, t, name));
                        }
                        else throw new ArgumentException($"E4109-04: MI manager path {name.Quote()} was not accepted.");
                        break;
                }
            }

            return true;
        }

        private Task<MIResult> QuerySources(MIQuery query)
        {
            var sourcequeries = GetEntries().
                Select(s => QuerySource(s, query)).
                ToArray();

            return Task.WhenAll(sourcequeries).ContinueWith(
                t =>
                {
                    var result = CreateResult("Sources");

                    if (t.Exception == null)
                        result = result.WithNestedResults(t.Result);

                    return result;
                });
        }

        private async Task<MIResult> QuerySource(SourceEntry entry, MIQuery query)
        {
            // An entry whose object does not implement IMISource yields a result holding an error
            // message instead of an exception.
            var result = entry.Source is IMISource mi ? await mi.Query(query) :
                CreateResult().WithErrorMessage($"W4097-24: source [{entry}] was not supported.");

            return result;
        }

        private MIRecordSet GetProcessRS()
        {
            var self = new MIProcess()
            {
                ProcessIdentifier = Process.GetCurrentProcess().Id,

                DomainName = Environment.UserDomainName,
                UserName = Environment.UserName,

                GCMemory = GC.GetTotalMemory(false),

                CommandLine = Environment.CommandLine,
                EntryAssembly = Assembly.GetEntryAssembly()?.Location,

                Implementation = GetType().AssemblyQualifiedName
            };

            // Record layouts for types such as MIProcess come from the record-set factory.
            var rs = MIRecordSetFactory.CreateSelf(self);

            return rs;
        }

        private MIRecordSet GetCollectionRS()
        {
            var rs = MIRecordSetFactory.CreateCollection(
                new MICollection("Sources"));

            return rs;
        }

        private MIRecordSet GetSourcesRS()
        {
            var rs = MIRecordSetFactory.Create("Sources",
                GetEntries().
                Select(ConvertEntry),
                MIRecordSetFlags.None);

            return rs;
        }

        private SourceEntry LookupSource(string key)
        {
            SourceEntry entry;

            lock (_syncroot)
                if (!_sources.TryGetValue(key, out entry))
                    throw new FileNotFoundException($"E4096-10: MI source {key.Quote()} was not found.");

            return entry;
        }

        private MIComponent ConvertEntry(SourceEntry argument)
        {
            return new MIComponent()
            {
                Key = argument.Key,

                TypeIdentifier = argument.Source.GetType().AssemblyQualifiedName,

                Tags = argument.Tags?.ToList()
            };
        }

        private static string DeriveComponentKey(object source)
        {
            // Builds a default key from the type name and hash code, for example
            // "Counter-43942917".
            return source.GetType().Name + "-" + source.GetHashCode().ToString();
        }

        private IEnumerable<SourceEntry> GetEntries()
        {
            lock (_syncroot)
                return _sources.Values.OrderBy(s => s.Key).ToList();
        }

        private IEnumerable<string> GetSourceNames()
        {
            lock (_syncroot)
                return _sources.Keys.ToList();
        }

        // We create a single instance of the MI manager.
        private static readonly Lazy<MIManager> _instance = new Lazy<MIManager>(() => new MIManager());

        // This provides internal access for serializing access to the MI directory.
        private readonly object _syncroot = new object();

        // The configuration information consists of all registered components.
        private readonly Dictionary<object, SourceEntry> _entries;

        // The lookup dictionary may be different from the component names
        private Dictionary<string, SourceEntry> _sources;

        private readonly Lazy<string> _mid;

        private string _givenmid;

        private class SourceEntry
        {
            private readonly Lazy<string> _key;

            private string _givenkey;

            /// <summary>
            /// An explicit key from parameters wins; the derived key is computed only when first
            /// needed and then kept.
            /// </summary>
            public string Key => _givenkey ?? _key.Value;

            public object Source { get; }

            public HashSet<string> Tags { get; private set; }

            public SourceEntry(object source)
            {
                Source = source;

                _key = new Lazy<string>(() => DeriveComponentKey(Source));
            }

            /// <summary>
            /// Returns true when the key or tag set changed; a null parameters object changes
            /// nothing and returns false.
            /// </summary>
            public bool ApplyParameters(MISourceParameters parameters = null)
            {
                var modified = false;

                if (parameters != null)
                {
                    // A null Key in non-null parameters clears the given key and falls back to the
                    // derived one.
                    if (_givenkey != parameters?.Key)
                    {
                        _givenkey = parameters.Key;
                        modified = true;
                    }

                    var tags = parameters?.Tags;
                    if (tags != null && 0 < tags.Count)
                    {
                        // Existing tags are replaced rather than merged: with tags {a,b} and new
                        // tags {c}, the entry ends with {c}.
                        Tags?.Clear();
                        Tags = Tags ?? new HashSet<string>();

                        foreach (var tag in tags)
                            Tags.Add(tag);

                        modified = true;
                    }
                    else
                    {
                        // Empty or absent tags clear the set, and this counts as a change only if
                        // tags existed before.
                        modified = modified || Tags != null;

                        Tags = null;
                    }

                }

                return modified;
            }
        }
    }
}
