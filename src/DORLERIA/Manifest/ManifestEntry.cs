/*
 * Holds one lazily populated view of a path in a manifest source: its change set, the first change
 * in it taken as the object itself, and the parsed manifest.xml if there is one. Population starts
 * on the first IsReady call or result access and runs once; the cache awaits IsReady before
 * handing the entry out. The ChangeSet, Manifest and Self accessors read the finished result
 * without waiting. Discard only marks the entry, and ReadContent keeps reading through the source
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Security.Data;

using Common;

namespace DORLERIA.Manifest
{
    internal class ManifestEntry : IManifestEntry
    {
        public ManifestEntry(IServiceProvider parent, IManifestSource source, IEnumerable<string> path)
        {
            this.Parent = parent ?? throw new ArgumentNullException(nameof(parent));
            this.Source = source ?? throw new ArgumentNullException(nameof(source));
            // Copied to an array so that later changes to the caller's sequence can't alter the
            // key.
            this.Path = path.ToArray();

            // Only builds the Lazy; nothing is read from the source until its value is first
            // requested.
            this.Invalidate();
            this._wsuri = new Lazy<string>(() => this.Path.ToRootedPath());
        }

        //delegates

        public ChangeSet ChangeSet => this.Result?.ChangeSet;

        public IServiceProvider Parent { get; }

        public string[] Path { get; }

        public IPublicationManifest Manifest => this.Result?.Manifest;

        public Change Self => this.Result?.Self;

        public IManifestSource Source { get; }

        /// <summary>
        /// Doesn't wait. Before population finishes, these accessors return null and log a warning.
        /// After a failed population, Task.Result throws an AggregateException.
        /// </summary>
        protected PopulateResult Result => this.GetResult();

        public bool WasDiscarded { get; private set; }

        protected string WorkspaceURI => this._wsuri.Value;

        private void Invalidate()
        {
            // Lazy's default thread-safe mode starts Populate once even if IsReady and the
            // accessors race. A faulted task is cached just like a successful one.
            _populate = new Lazy<Task<PopulateResult>>(() => this.Populate());
        }

        public override string ToString() => this.GetType().Name;

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIA.Diagnostics.DORLERIAManifestVerboseTraceFlag));

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateDebug()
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

        //api

        public async Task IsReady()
        {
            // Later calls await the same stored task, so population never repeats.
            await _populate.Value;
        }

        public async Task<Stream> ReadContent(IEnumerable<string> relativepath)
        {
            // Paths are relative to the entry: Path ["a","b"] with ["x.txt"] reads a/b/x.txt.
            return await this.Source.ReadContent(this.Path.Concat(relativepath));
        }

        //master cache APIs

        public void Discard()
        {
            // Idempotent: the trace is written only on the first call.
            if (!this.WasDiscarded)
            {
                this.WasDiscarded = true;
                this.Trace(Verbose, "M4519-01: DORLERIA manifest " + WorkspaceURI.Quote() + " discarded.");
            }
        }

        //private impl 

        private PopulateResult GetResult()
        {
            PopulateResult result;

            // Reading Value here starts population if nothing else has started it yet.
            if (_populate.Value.IsCompleted)
            {
                result = _populate.Value.Result;
            }
            else
            {
                Warning(true, "W5158-02: manifest entry " + this.Path.ToRootedPath() + " result is not available.");
                result = null;
            }
            return result;
        }

        private async Task<PopulateResult> Populate()
        {
            try
            {
                var cset = await this.Source.ReadChangeSet(this.Path);
                // A null change set, or one with no elements, counts as a missing object.
                // Otherwise the first element is taken as the object itself.
                var self = cset?.Elements.FirstOrDefault() ?? throw new FileNotFoundException("E4496-26: object " + this.Path.ToPath().Quote() + " was not found.");
                // A missing or unreadable manifest yields null instead of failing the entry.
                var manifest = await TryReadManifest(self.ExtractChange("manifest.xml"));

                this.Trace(Verbose, "M4431-05: DORLERIA manifest " + WorkspaceURI.Quote() + " populated:", manifest?.ToDebugString(), cset.ToDebugString());

                var result = new PopulateResult();

                result.Manifest = manifest;
                result.ChangeSet = cset;
                result.Self = self;

                return result;
            }
            catch (Exception ex)
            {
                this.Warning(Verbose, "E4546-09: DORLERIA manifest cache failed to populate " + WorkspaceURI.Quote() + " [" + ex.GetType().Name + "]:", ex);
                // Rethrown so that the cached task faults and every awaiting caller sees the
                // error. The warning appears only when verbose tracing is on.
                throw ex.PreserveStackTrace();
            }
        }

        private async Task<IPublicationManifest> TryReadManifest(Change element)
        {
            IPublicationManifest manifest = null;

            try
            {
                // The manifest is read only when the extracted change counts as user-visible;
                // otherwise it stays null.
                if (element.IsUserVisible())
                {
                    using (var content = await this.Source.ReadContent(this.Path.Concat(new[] { element.Name })))
                    {
                        manifest = XmlManifestFactory.Read(content);
                    }
                }
                else
                {
                    Warning(Verbose, "W4436-01: DORLERIA manifest " + WorkspaceURI.Quote() + " file was not present.");
                }
            }
            catch (Exception ex)
            {
                Warning(Verbose, "E4967-02: DORLERIA manifest acquisition failed: " + ex.Message, ex);
            }
            return manifest;
        }

        protected class PopulateResult
        {
            public ChangeSet ChangeSet;
            public IPublicationManifest Manifest;
            public Change Self;
        }

        private Lazy<Task<PopulateResult>> _populate;
        private readonly Lazy<string> _wsuri;
    }

    public static class ManifestExtensions
    {
        public static IManifestEntry GetManifestEntry(this CertificateLookupResult clr)
        {
            // Null when the lookup's entry isn't an IManifestEntry.
            return clr.ManifestEntry as IManifestEntry;
        }
    }
}
