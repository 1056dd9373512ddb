/*
 * Turns a repository hostname or URI into the address of one endpoint that answered with an
 * acceptable repository status. Resolve seeds a queue with the given URI and the given locations.
 * It then walks the State steps in order, adding candidates from DNS service records, from the
 * registered manifest providers and finally a default https address. After each step it probes the
 * queued candidates with TryConnect until one connects. The manifest providers live in a static
 * set shared by all callers and guarded by a lock. The returned array holds at most one entry, and
 * it is empty when nothing connected.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;


using Communication.Interfaces;
using Communication.Client.DNS;
using Communication.Monitoring;

using Common;
using Common.Collections;

using DRATAVEL.Data;
using DRATAVEL.Security;
using DRATAVEL.Exceptions;

using static Common.StringExtensions;

namespace DRATAVEL.Network
{
    public static class CubeRepositoryFinder
    {
        private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeRepositoryFinder));
        private static void Trace(bool condition, string message, params object[] data)
        {
            if (condition == true) {
                Trace(condition, LogSeverity.Debug, message, data);
            }
        }

        private static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition) {
                // The class name is padded to a left-aligned 30-character field, so
                // "CubeRepositoryFinder" is followed by ten spaces before the closing bracket.
                Log.Create(severity).WithHeader("[{0,-30}] {1}",  "CubeRepositoryFinder", message).WithData(data).Submit();
            }
        }

        /// <summary>
        /// Shared by every Resolve call; every read and write locks on the set itself.
        /// </summary>
        private static readonly OrderedSet<IManifestProvider> _providers = new OrderedSet<IManifestProvider>();

        public static void RegisterManifestProvider(IManifestProvider provider)
        {
            lock (_providers) {
                if (_providers.Add(provider))
                {
                    Trace(Verbose, "M5265-14: using manifest provider [" + provider + "].");
                }
            }
        }
        public static void Clear()
        {
            lock (_providers) {
                _providers.Clear(); }
        }

        /// <summary>
        /// Resolve advances with state++ and stops before Final, so the declaration order is the
        /// lookup order; Initial adds nothing and only probes the seeded candidates.
        /// </summary>
        private enum State
        {
            Initial = 0,
            DnsServiceRecords,
            ManifestProviders,
            HttpsDefaultUrl,
            Final
        }

        /// <summary>
        /// Outcome of one probe; WasConnected becomes true only after a repository status has
        /// passed CheckRepositoryStatus.
        /// </summary>
        private class ConnectionStatus
        {
            public bool WasConnected;
            public List<string> PromotedLocations;
        }

        public static async Task<string[]> Resolve(string argument, string[] givenlocations = null)
        {
            var endpoints = new OrderedSet<string>();    // discovered prospective locations
            var result    = new OrderedSet<string>();    // connectable locations found

            var state = State.Initial;

            var (hostname, givenuri) = ValidateParameters(argument);
            if (givenuri != null) endpoints.Add(givenuri);
            // Locations starting with "cube:" are dropped; the rest are probed in Initial, after
            // the given URI.
            endpoints.AddRange(givenlocations?.Where(ShouldUseGivenLocation));

            // always iterate until we find a connectable endpoint:
            for (state = State.Initial; state < State.Final && result.Count == 0; state++)
            {
                // A failing lookup is logged, and the loop still probes whatever is queued before
                // moving to the next state.
                try {
                    switch (state) {
                        case State.DnsServiceRecords:
                            // DNS results pass through NormalizeUri before they are queued;
                            // provider results are queued as returned.
                            endpoints.AddRange((await LookupDnsServiceRecords(hostname)).Select(NormalizeUri));
                            break;
                        case State.ManifestProviders:
                            endpoints.AddRange(await InquireManifestProviders(hostname));
                            break;
                        case State.HttpsDefaultUrl:
                            endpoints.Add("https://" + hostname + ":4712/");
                            break;
                        default:
                        case State.Initial:
                            break;
                    }
                    Trace(Verbose, "M5166-05: repository " + hostname.Quote() + " lookup found " + endpoints.Count + " endpoint(s) in state " + state + " ... ", endpoints.ToSeparatorList("\n"));
                }
                catch (Exception ex)
                {
                    ex = ex.PruneToSignificant();
                    Trace(Verbose, LogSeverity.Warning, "W5264-15: repository " + hostname.Quote() + " lookup failed in state " + state + ": " + ex.Message, ex);
                }

                // Candidates are probed in insertion order. The first that connects ends this
                // drain and, through the loop condition, the whole search, so later candidates are
                // never tried.
                while (0 < endpoints.Count) {
                    var epuri = endpoints.RemoveFirst();
                    var constat = await TryConnect(epuri, hostname);

                    if (constat.WasConnected) {
                        result.Add(epuri);
                        break;
                    }
                }
            }

            if (!result.Any()) {
                Trace(true, LogSeverity.Warning, "W5166-05: repository " + argument.Quote() + " was not found.");
            }
            else {
                Trace(true, LogSeverity.Debug, "W5166-55: repository " + argument.Quote() + " found " + result.Count() + " locations: " + result.ToSeparatorList());
            }

            return result.ToArray();
        }

        /// <summary>
        /// Every failure inside the try is caught and reported to CommunicationMonitor as
        /// ConnectionFailed, and WasConnected stays false. This includes a missing repository
        /// status and a rejection by CheckRepositoryStatus. Whether an outcome is also traced
        /// depends on what Report returns.
        /// </summary>
        private static async Task<ConnectionStatus> TryConnect(string epuri, string hostname)
        {
            var result = new ConnectionStatus();
            try
            {
                var client = DRATAVELFactory.GetClient(epuri);
                var status = await client.Status();
                // Only the first RepositoryStatus among the items is checked; items of other types
                // are ignored.
                var rs = status.Items.OfType<RepositoryStatus>().FirstOrDefault();
                if (rs != null)
                {
                    CheckRepositoryStatus(epuri, rs, hostname);
                    result.PromotedLocations = new List<string> { rs.Location };
                    result.WasConnected = true;
                }
                else
                {
                    // Thrown only so that the catch below reports it as a failed connection.
                    throw new ApplicationException("W5239-22: repository " + hostname.Quote() + " did not return a repository-status.");
                }
                if (CommunicationMonitor.Report(CommunicationMonitorEventCode.Success, "cube", epuri))
                {
                    Trace(Verbose, LogSeverity.Notice, "M5166-20: repository " + hostname.Quote()  + " connected via " + epuri.Quote() + ".");
                }
            }
            catch (Exception ex)
            {
                ex = ex.PruneToSignificant();
                if (CommunicationMonitor.Report(CommunicationMonitorEventCode.ConnectionFailed, "cube", epuri, null, ex))
                {
                    Trace(true, LogSeverity.Warning, "W5166-11: repository " + epuri.Quote() + " connect unsuccessful:", ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Throws when MatchName rejects the reported owner and the kind is Standard; for any other
        /// kind the mismatch is only logged. A host mismatch between the probed URI and the
        /// reported Location is only a warning.
        /// </summary>
        private static void CheckRepositoryStatus(string epuri, RepositoryStatus rs, string hostname)
        {
            var errors = new List<Exception>();
            if (!MatchName(hostname, rs.Owner))
            {
                if (rs.Kind == RepositoryKind.Standard) {
                    errors.Add(new CubeBindingException("E5166-23: repository " + epuri.Quote()  + " owner "+ rs.Owner.Quote() + " does not match hostname " + hostname.Quote() + "."));
                } else {
                    Trace(true, LogSeverity.Warning, "W5241-04: repository " + epuri.Quote() + " owner "+ rs.Owner.Quote() + " accepted in distributed mode.");
                }
            }
            // GetHostName constructs a Uri, so a Location that cannot be parsed throws here, and
            // TryConnect counts that as a failed connection.
            if (!MatchName(GetHostName(epuri), GetHostName(rs.Location)))
            {
                Trace(true, LogSeverity.Warning, "W5166-24: repository " + epuri.Quote() + " endpoint hostname mismatch: (" + epuri + ", " + rs.Location + ").");
            }
            if (0 < errors.Count) {
                // The errors are collected and thrown as one; only the owner check adds to the
                // list.
                throw errors.CombineToOne();
            }
        }

        /// <summary>
        /// The prefix test is case-sensitive, so "CUBE:x" is kept.
        /// </summary>
        private static bool ShouldUseGivenLocation(string argument)
        {
            return !argument.StartsWith("cube:");
        }

        private static bool MatchName(string expect, string argument)
        {
            return DRATAVEL.Security.RepositoryNameValidator.MatchRepositoryOwnerName(expect, argument);
        }

        /// <summary>
        /// A valid hostname is used as it stands and gives no seed URI. http, https and crrp URIs
        /// give their host together with the full URI as a seed. A cube URI gives only its host, so
        /// "cube:repo.example" yields repo.example. Other schemes throw NotSupportedException, and
        /// anything else throws ArgumentException.
        /// </summary>
        private static (string hostname, string uri) ValidateParameters(string argument)
        {
            string  uri = null;
            string  hostname = null;

            if (NameValidation.ValidateHostName(argument)) {
                hostname = argument;
            }
            else if (Uri.TryCreate(argument, UriKind.Absolute, out var resolveruri))
            {
                switch (resolveruri.Scheme) {
                    case "http":
                    case "https":
                    case "crrp":
                        hostname = resolveruri.Host;
                        uri = resolveruri.ToString();
                        break;
                    case "cube":
                        hostname = GetHostName(resolveruri.ToString());
                        break;
                    default:
                        throw new NotSupportedException("E5166-03: CUBE resolver URI scheme " + resolveruri.Scheme.Quote() +" was not supported.");
                }
            }
            else {
                throw new ArgumentException("E5166-01: expected hostname or URI.");
            }

            return (hostname, uri);
        }

        private static string NormalizeUri(string argument)
        {
            var suri = new Uri(argument).ToString();
            return suri;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Within each of the three queries,
        /// records are taken in descending Priority. All cuty records fold into one "cuty:" URI and
        /// all crrp records into one "crrp:" URI, while each https record becomes its own URI. The
        /// cuty URI comes first, then the crrp URI, then the https URIs.
        /// </summary>
        private static Task<string[]> LookupDnsServiceRecords(string hostname)
        {
            var https = new OrderedSet<string>();
            var crrp  = new OrderedSet<string>();
            var cube  = new OrderedSet<string>();

            ObjectFactory.CreateInstance<IDnsResolverFactory>(out var factory);

            var dnsresolver = factory.CreateStandaloneResolver();
            foreach (var record in dnsresolver.GetServiceRecords(hostname, "cube", "cuty")
                .OrderByDescending(s => s.Priority))
            {
                https.Add(record.Target + ":" + record.Port);
            }
            if (0 < https.Count)
            {
                var suri = "cuty:" + hostname;
                // Records a.example:443 (Priority 20) and b.example:8443 (Priority 10) give
                // "cuty:repo.example?r=a.example%3A443&r=b.example%3A8443"; the escaped colons
                // keep GetHostName's split intact.
                suri += "?r=" + https.Select(r => Uri.EscapeDataString(r)).ToSeparatorList("&r=");
                cube.Add(suri);
            }

            foreach (var record in dnsresolver.GetServiceRecords(hostname, "cube", "crrp")
                .OrderByDescending(s => s.Priority))
            {
                crrp.Add(record.Target + ":" + record.Port);
            }
            if (0 < crrp.Count)
            {
                cube.Add("crrp:" + hostname + "?r=" + crrp.Select(r => Uri.EscapeDataString(r)).ToSeparatorList("&r="));
            }

            foreach (var record in dnsresolver.GetServiceRecords(hostname, "cube", "https")
                .OrderByDescending(s => s.Priority))
            {
                cube.Add("https://" + record.Target + ":" + record.Port);
            }

            return Task.FromResult(cube.ToArray());
        }

        /// <summary>
        /// cube, crrp and cuty take the text between the first ':' and the next ':' or '?', so
        /// "cuty:repo.example?r=x" gives "repo.example". Unknown schemes give null, and a string
        /// that is not an absolute URI makes the constructor throw.
        /// </summary>
        public static string GetHostName(string suri)
        {
            var resolveruri = new Uri(suri);
            switch (resolveruri.Scheme) {
                case "http":
                case "https":
                    return resolveruri.Host;
                case "cube":
                case "crrp":
                case "cuty":
                    return suri.Split(':', '?').Skip(1).FirstOrDefault();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The providers are copied under the lock and awaited outside it, because await is not
        /// allowed inside a lock; registrations or a Clear made meanwhile do not affect this pass.
        /// A provider that throws is logged and skipped, and the results of the others are still
        /// returned.
        /// </summary>
        private static async Task<string[]> InquireManifestProviders(string hostname)
        {
            var result = new List<string>();
            IEnumerable<IManifestProvider> providers;
            lock (_providers)
            {
                providers = _providers.ToList();
            }
            foreach (var provider in providers) {
                try {
                    result.AddRange(await provider.ResolveEndpoints(hostname));
                }
                catch (Exception ex) {
                    Trace(true, LogSeverity.Warning, "W5265-15: manifest provider [" + provider + "] failed, ignored: " + ex.Message, ex);
                }
            }
            return result.ToArray();
        }
    }
}
