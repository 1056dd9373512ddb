/*
 * Discovers repository advertisements from a list of URIs: user-added locations first, then the
 * configured defaults unless a trace flag disables them. Every location is queried concurrently.
 * An https location is fetched over HTTP, a settings location is read as a file, and a resource
 * location is read from an assembly resource; each one is parsed by RepositoryAdReader. A failing
 * source becomes an Error on that source's own collection instead of an exception. All results are
 * then merged into one collection whose Error gathers every source failure.
 */
using DORLERIA.Configuration;
using DORLERIA.Diagnostics;
using Common.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using System.Reflection;

namespace DORLERIA.Repositories
{
    /// <summary>
    /// Implements runtime discovery of repositories on the local system or accessible remotely. 
    /// End user can specify additional sources to look for by name.
    /// </summary>
    public class RepositoryAdCollector
    {
        /// <summary>
        /// Being an ordered set, duplicates are dropped and insertion order is kept; each entry
        /// must parse as a URI, since GetAdvertisements converts it with new Uri.
        /// </summary>
        public OrderedSet<string> AdditionalLocations { get; }

        public IEnumerable<string> DefaultLocations => DORLERIAConfiguration.AdvertisementLocations;

        /// <summary>
        /// Assembly searched for resource: locations; when null, the assembly of this collector's
        /// runtime type is used.
        /// </summary>
        public Assembly ResourceAssembly { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() => GetType().Name;

        public RepositoryAdCollector()
        {
            AdditionalLocations = new OrderedSet<string>();
        }

        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(RepositoryAdCollector));

        /// <summary>
        /// A trace flag doubles as the switch that leaves out the configured default locations.
        /// </summary>
        bool DisableDefaultLocations => ClassTrace.IsTraceEnabled(typeof(DORLERIADisableAdvertisementLocationsTraceFlag));

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                // The header pads the collector's name, its type name from ToString, to 30
                // characters.
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(true, LogSeverity.Debug, message, data);
            }
        }

        public async Task<Data.RepositoryAdCollection> GetAdvertisements()
        {
            List<Uri> locations = new List<Uri>();

            // A malformed location string throws here, outside the per-source error handling, so
            // it fails the whole call.
            locations.AddRange(AdditionalLocations.Select(e => new Uri(e)));

            if (!DisableDefaultLocations)
            {
                locations.AddRange(DefaultLocations.Select(e => new Uri(e)));
            }

            Trace(Verbose, "M5031-01: repository advertisement collector locations:", locations.ToSeparatorList("\n"));

            // Query all locations.
            Data.RepositoryAdCollection[] sresults = await Task.WhenAll(locations.Select(QueryAdvertisement));

            // Aggregate all results.
            Data.RepositoryAdCollection result = AggregateResults(sresults);

            if (Verbose)
            {
                Log.Create(LogSeverity.Debug).WithHeader("M4807-01: repository advertisement collector result:").WithData(locations.ToSeparatorList("\n")).WithFormattedData(result).Submit();
            }

            return result;
        }

        /// <summary>
        /// Shared empty list that stands in for a null Results so SelectMany does not throw; it is
        /// only enumerated.
        /// </summary>
        static readonly List<Data.RepositoryAdResult> NoResults = new List<Data.RepositoryAdResult>();

        private Data.RepositoryAdCollection AggregateResults(Data.RepositoryAdCollection[] sresults)
        {
            Data.RepositoryAdCollection result = new Data.RepositoryAdCollection();

            // For example, a failed source with null Results plus a source with three results
            // gives three results and an Error with one inner exception.
            result.Results = sresults.SelectMany(r => r.Results ?? NoResults).ToList();

            // OfType drops the null errors of sources that succeeded.
            IEnumerable<Exception> errors = sresults.Select(r => r.Error).OfType<Exception>();

            if (errors.Any())
            {
                result.Error = new AggregateException(errors);
            }

            // The merged collection's Source stays null; only per-source collections carry one.
            return result;
        }

        private async Task<Data.RepositoryAdCollection> QueryAdvertisement(Uri location)
        {
            Data.RepositoryAdCollection result;

            try
            {
                // Only https, settings and resource are accepted; any other scheme, such as http
                // or file, becomes a NotSupportedException and is reported as a source failure
                // below.
                switch (location.Scheme)
                {
                    case "https":
                        result = await GetWebAdvertisement(location);
                        break;

                    case "settings":
                        result = await ReadSettingsFile(location);
                        break;

                    case "resource":
                        result = ReadResource(location);
                        break;

                    default:

                        throw new NotSupportedException("E4805-11: URI scheme " + location.Scheme.Quote() + " was not supported.");
                }
            }
            catch (Exception e)
            {
                result = new Data.RepositoryAdCollection();

                e = e.PruneToSignificant();

                // The failure is wrapped with the source URI and returned as data, so the other
                // sources still contribute results.
                result.Error = new ApplicationException("W5031-02: repository advertisement source " + location.ToString().Quote() + " failed.", e);

                Trace(true, LogSeverity.Warning, result.Error.Message, e);
            }

            // Source is set on both the success and the failure path.
            result.Source = location.ToString();

            return result;
        }

        private Data.RepositoryAdCollection ReadResource(Uri location)
        {
            string resource = location.Segments.Last();

            Assembly a = ResourceAssembly ?? GetType().Assembly;

            using (Stream input = a.GetResourceStream(resource))
            {
                return RepositoryAdReader.Parse(input);
            }
        }

        private async Task<Data.RepositoryAdCollection> ReadSettingsFile(Uri location)
        {
            string file = location.Segments.ToPath();

            // Relative paths are resolved against the configured settings directory.
            file = Path.IsPathRooted(file) ? file : Path.Combine(DORLERIAConfiguration.SettingsDirectory, file);

            using (Stream input = File.OpenRead(file))
            using (Stream content = new MemoryStream())
            {
                // The file is copied fully into memory before parsing.
                await input.CopyToAsync(content);

                // The copy leaves the position at the end, so it is rewound or the parser would
                // see an empty stream.
                content.Position = 0;

                return RepositoryAdReader.Parse(content);
            }
        }

        private async Task<Data.RepositoryAdCollection> GetWebAdvertisement(Uri location)
        {
            // A new HttpClient is created per request and disposed together with the response
            // stream after parsing.
            using (var client = new HttpClient())
            using (Stream content = await client.GetStreamAsync(location))
            {
                return RepositoryAdReader.Parse(content);
            }
        }
    }
}
