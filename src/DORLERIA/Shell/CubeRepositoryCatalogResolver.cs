using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Streams;

using Common;
using Common.Collections;

using DRATAVEL.Network;

using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Shell
{
    /// <summary>
    /// Resolves a cube hostname to its network locations by searching the repository at
    /// SearchLocation for a repository manifest that names the host.
    /// </summary>
    public class CubeRepositoryCatalogResolver : IManifestProvider
    {
        public string SearchLocation { get; set; }
        public string DomainSuffix { get; set; }

        private DORLERIAManifestCache Cache { get; }

        private IManifestSource ManifestSource { get; }

        //
        // Contuctors.

        public CubeRepositoryCatalogResolver()
        {
            SearchLocation = "people.directory.example";
            DomainSuffix = ".cube";

            //
            // Set up the manifest cache, use the local publication cache as the data souce.

            Cache = new DORLERIAManifestCache(null);

            ManifestSource = new PublicationCacheManifestSource(Cache);

            // The cache reads from the local publication cache through this source, registered at
            // the "~" root, so GetSearchEntry below can find manifests.
            Cache.RegisterSource(ManifestSource, PathBuilder.Parse("~"));
        }

        //
        // Utility.

        protected bool Verbose => true;

        /// <summary>
        /// The type name fills the fixed-width header column in Trace.
        /// </summary>
        public override string ToString() => GetType().Name;

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            // The caller's condition decides whether anything is logged; "{0,-30}" left-aligns
            // this object's name in a 30-character column.
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            Trace(condition, LogSeverity.Trace, message, data);
        }

        //
        // --
        public async Task<string[]> ResolveEndpoints(string hostname)
        {
            IPublicationManifest manifest;
            var locations = new OrderedSet<string>();

            var searchrepository = RepositoryManager.Lookup(SearchLocation);

            //
            // Create anchors to help us find repository record.

            var canonicallocation = "cube:" + hostname;

            // The anchor is a hash of the exact canonical locator, so only a record for exactly
            // "cube:" plus the hostname matches; the hostname is not normalized here.
            var anchors = new[]
            {
                canonicallocation.ToSHA256(), //< search locator for exact canonical repository locator.
            };

            Trace(Verbose, "M5265-13: repository " + canonicallocation.Quote() + " searching at " + searchrepository.Location.Quote() + " ...");

            var psr = await new SearchTask(searchrepository, (global::Security.Context.ISecurityContext)null)
                .WithContentType("x-application/pub-4504-17-repository")
                .WithAnchors(anchors)
                .Start();

            Trace(Verbose, "M5265-13: repository " + canonicallocation.Quote() + " found " + psr.Publications?.Length + " publications ...");

            // A null publication list means nothing was found; the loop is skipped and the warning
            // below is logged.
            if (psr.Publications != null)
            foreach (var record in psr.Publications)
            {
                //
                // Make sure the manifest payload is locally cached.  This can help resolve any
                // search results that are found locally but are not resolvable (the publication data for the each is not
                // locally cached.)

                var _ = PublicationCache.Lookup(record);

                //
                // Now, load the search manifest from the local publication cache.

                var mentry = await Cache.GetSearchEntry(record.ContentKey);

                // A missing entry or a non-manifest entry leaves manifest null, and the record is
                // skipped.
                if (mentry?.Manifest is IPublicationManifest)
                {
                    manifest = mentry.Manifest;
                }
                else
                {
                    //
                    // The entry was not found - normal case
                    // -> continue.

                    manifest = null;
                }

                //
                // Validate manifest...

                if (manifest is { } && IsValidateManifest(hostname, manifest))
                {
                    //
                    // Load all 'host' entries and append the 'location' properties...

                    if (manifest.GetPropertyText("NetworkLocations") is { } neturis)
                    {
                        var separators = new[] { ' ', '\r', '\n', '\t', ';', ',' };

                        // Any mix of whitespace, ';' and ',' separates entries and empty pieces
                        // are dropped, e.g. "a; b,c" gives "a", "b", "c".
                        var uris = neturis.Split(separators, System.StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

                        // Locations from every matching record collect into one set.
                        locations.AddRange(uris);
                    }
                }
            }

            // No locations is not an error here; the caller gets an empty array after the warning.
            if (!locations.Any())
            {
                Log.CreateWarning().WithHeader("W5264-21: repository manifest for host " + hostname.Quote() + " was not found.").Submit();
            }

            return locations.ToArray();
        }

        //
        // --
        private bool IsValidateManifest(object hostname, IPublicationManifest manifest)
        {
            Log.CreateRestraint().WithHeader("Q5264-20: @IsValidateManifest: " + hostname + ":").WithData(manifest.ToDebugString()).Submit();

            return true;
        }
    }
}
