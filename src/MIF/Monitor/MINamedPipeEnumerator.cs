namespace MIF.Monitor
{
    using Common;
    using Common.Stateful;
    using MIF.Abstract;
    using IXRENIX.Monitor;
    using MIF.Data;
    using MIF.Data.RecordSets;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Timers;
    using Converters;

    /// <summary>
    ///     Enumerates local processes matching the process name filter and connects to them via named pipe proxies.
    /// </summary>
    public class MINamedPipeEnumerator : MISourceBase, IMIEnumerator
    {
        /// <summary>
        /// This is the built-in list of semicolon-separated wildcard patterns. It is always
        /// appended after any user-supplied filter.
        /// </summary>
        private const string Derived_ProcessNameFilterDefault = "runtest;quasadex.console;brivotec*;dorleria.*;TermLog2WB;Techlog*;vxcoin*;cune*;cuho*;dotnet;dratavel.*";

        private readonly Dictionary<int, MINamedPipeProxy> _proxies;

        private readonly Dictionary<string, MINamedPipeProxy> _namedproxies;

        private readonly WaitableEventQueue<PopulateEvent> _populationwaiters;

        // poll control
        private readonly Lazy<Regex> _processfilter;

        private readonly Timer _polltimer;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MINamedPipeEnumerator" /> class.
        /// </summary>
        /// <param name="hostname">Name of the host.</param>
        /// <param name="programfilter">The programfilter.</param>
        public MINamedPipeEnumerator(string hostname = null, string programfilter = null)
        {
            HostName = hostname ?? Environment.MachineName;
            // User entries come first and the defaults follow. A null programfilter still yields a
            // leading ";" before the defaults.
            ProcessNameFilter = programfilter + ";" + ProcessNameFilterDefault;
            _proxies = new Dictionary<int, MINamedPipeProxy>();
            // The regex is built on first use, which keeps the constructor free of filter parsing
            // and its trace output.
            _processfilter = new Lazy<Regex>(ValidateProcessNameFilter);
            _populationwaiters = new WaitableEventQueue<PopulateEvent>();
            _namedproxies = new Dictionary<string, MINamedPipeProxy>();
            // The interval is one second between populate ticks.
            _polltimer = new Timer(1000d);

            AddHandler<PopulateEvent>(ProcessPopulate);
            AddHandler<ProxyStateChangedEvent>(ProcessProxyStateChanged);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<QueryEvent>(ProcessQuery);
            AddHandler<TickEvent>(ProcessTick);

            _polltimer.Elapsed += (sender, args) => QueueEvent(new TickEvent());
            // AutoReset is off, so each elapse raises exactly one tick. The timer only runs again
            // when a populate turns it back on, which keeps ticks from piling up when a populate
            // runs slowly.
            _polltimer.AutoReset = false;
        }

        /// <summary>
        ///     Gets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public string HostName { get; }

        /// <summary>
        ///     Gets the proxies.
        /// </summary>
        /// <value>The proxies.</value>
        public IEnumerable<MINamedPipeProxy> Proxies => GetProxies();

        /// <summary>
        ///     Gets the connected connectors.
        /// </summary>
        /// <value>The connectors.</value>
        public IEnumerable<MINamedPipeProxy> Connectors => GetProxies(p => p.IsConnected);

        /// <summary>
        ///     Gets the name of the process filter.
        /// </summary>
        /// <value>The name of the process filter.</value>
        public string ProcessNameFilter { get; }

        /// <summary>
        ///     Gets the name of the process filter default.
        /// </summary>
        /// <value>The name of the process filter default.</value>
        public string ProcessNameFilterDefault => Derived_ProcessNameFilterDefault;

        /// <summary>
        ///     Gets the process filter.
        /// </summary>
        /// <value>The process filter.</value>
        protected Regex ProcessFilter => _processfilter.Value;

        /// <summary>
        ///     Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString() => "MI-NP-Enum(" + HostName + ")";

        /// <summary>
        ///     Gets a value indicating whether [show proxies].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show proxies]; otherwise, <c>false</c>.
        /// </value>
        protected bool ShowProxies => Verbose;

        /// <summary>
        ///     Validates the name of the process filter.
        /// </summary>
        /// <returns></returns>
        private Regex ValidateProcessNameFilter()
        {
            var filter = WildcardFactory.BuildWildcardsFromList(ProcessNameFilter);
            Trace(Verbose, "R5005-08: using [ProcessNameFilter]:", filter.ToString());
            return filter;
        }

        /// <summary>
        ///     Processes the populate event.
        /// </summary>
        /// <param name="e">The e.</param>
        private void ProcessPopulate(PopulateEvent e)
        {
            var isset = false;
            Exception exception = null;

            try
            {
                PopulateWork();

                // While any proxy is not yet ready, the populate event is parked rather than
                // completed. A later proxy state change completes it once no proxy is pending.
                if (AreProxiesPending())
                {
                    _populationwaiters.Enqueue(e);
                    isset = true;
                }

                if (!_polltimer.Enabled)
                {
                    _polltimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // The event is completed here only when it was not parked: either it finished
            // synchronously or it threw. On failure, the exception is handed to the waiter.
            if (!isset)
            {
                e.Complete(exception);
            }
        }

        /// <summary>
        ///     Processes the proxy state changed event.
        /// </summary>
        /// <param name="e">The e.</param>
        private void ProcessProxyStateChanged(ProxyStateChangedEvent e)
        {
            Trace(
                ShowProxies,
                $"M4125-19: MI/NPE proxy {e.Proxy.PID}" +
                (e.Proxy.IsConnected
                    ? " connected"
                    : null) +
                (e.Proxy.IsReady
                    ? " ready"
                    : null) +
                (e.Proxy.Error != null
                    ? " failed"
                    : null));

            var program = e.Proxy.RemoteStatus?.ProgramName;

            if (program != null)
            {
                lock (_namedproxies)
                {
                    if (e.Proxy.IsReady)
                    {
                        Trace(
                            Verbose,
                            "U4857-03: named proxy " +
                            program.Quote() +
                            " -> [" + e.Proxy + "]  is ready ...");

                        // A program name maps to one proxy. If two ready processes report the same
                        // name, the later one replaces the earlier one.
                        _namedproxies[program] = e.Proxy;
                    }
                    else
                    {
                        // Any non-ready state drops the name. A name query then fails until the
                        // proxy becomes ready again.
                        _namedproxies.Remove(program);
                    }
                }
            }

            // Every state change re-checks readiness. The first change that leaves no proxy
            // pending releases all parked populate waiters at once, with no error.
            if (!AreProxiesPending())
            {
                _populationwaiters.Complete(null);
            }
        }

        bool MatchesProcessFilter(Process p) => ProcessFilter.IsMatch(p.ProcessName);

        /// <summary>
        ///     Processes the query event.
        /// </summary>
        /// <param name="e">The query event.</param>
        private void ProcessQuery(QueryEvent e)
        {
            var ok = false;
            Exception exception = null;

            try
            {
                ok = QueryDispatch(e);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // A true result means a continuation will complete the query later. A false result
            // means the result was set synchronously or an exception occurred, so the query is
            // completed here.
            if (!ok)
            {
                e.Complete(exception);
            }
        }

        /// <summary>
        ///     Processes the tick event.
        /// </summary>
        /// <param name="e">The e.</param>
        private void ProcessTick(TickEvent e)
        {
            // Each tick queues a fresh populate. That populate turns the timer back on, which
            // keeps polling going.
            QueueEvent(new PopulateEvent());

            // trigger polling for connector notifications
            foreach (var proxy in Proxies)
            {
                // Proxies is a snapshot copy, so proxies added or removed during OnTick do not
                // affect this loop.
                proxy.OnTick();
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            // The guard keeps repeated dispose events from entering the final state twice.
            if (!(State is StatefulObject.Final))
            {
                SetState(new StatefulObject.Final());
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///     Dispose resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The timer is disposed after the base dispose, so a tick that is already queued may
            // still arrive.
            _polltimer.Dispose();
        }

        /// <summary>
        ///     Determines whether [are proxies pending].
        /// </summary>
        /// <returns><c>true</c> if any proxy is not ready yet.</returns>
        private bool AreProxiesPending()
        {
            // Only valid from inside event processing, because it relies on the serialized handler
            // context.
            Assert(IsProcessing);

            lock (_proxies)
            {
                return _proxies.Values.Any(e => !e.IsReady);
            }
        }

        /// <summary>
        ///     Querys the dispatch.
        /// </summary>
        /// <param name="query">The query event.</param>
        /// <returns>true if async</returns>
        /// <exception cref="System.ArgumentException">
        ///     unmatched path
        ///     or
        ///     did not find requested proxy
        /// </exception>
        private bool QueryDispatch(QueryEvent query)
        {
            var async = false;
            var analyzer = new MIQueryAnalyzer(query.Parameters);
            Trace(ShowIO, $"M4108-05: MI <==== query {analyzer.Path.Quote()}");

            // With no path segments, the query describes the enumerator itself and lists its
            // collections.
            if (analyzer.NumberOfSegments == 0)
            {
                query.Result = QuerySelf();
            }
            else
            {
                // Only the first segment selects the target. The remaining segments form the
                // nested query.
                var firstname = analyzer.Names.First();
                var qq = analyzer.CreateNestedQuery();
                MINamedPipeProxy p = null;

                switch (firstname)
                {
                    case "Connectors":
                        query.Result = CreateResult().WithRecordSet(GetConnectorsRS());
                        break;

                    case "Processes":
                        // The query is completed by the continuation once every connected proxy
                        // has answered or failed.
                        QueryProcesses(query, qq).ContinueWith(t => QueryComplete(query, t));
                        async = true;
                        break;

                    default:
                        // A numeric first segment is taken as a process id and looked up among all
                        // proxies, ready or not. Any other text is looked up by program name among
                        // ready proxies only.
                        if (int.TryParse(firstname, out var pid))
                        {
                            // This read is not taken under the _proxies lock, unlike the other
                            // accesses to that dictionary.
                            if (!_proxies.TryGetValue(pid, out p))
                            {
                                throw new ArgumentException("E4108-09: MI enumerator did not find the given proxy.");
                            }
                        }
                        else
                        {
                            // Process name, expecting a unique addressed process (proxy)
                            if (!_namedproxies.TryGetValue(firstname, out p))
                            {
                                throw new ArgumentException($"E4108-08: MI enumerator expected process identifier or program-name, got {firstname.Quote()}.");
                            }
                        }

                        break;
                }

                if (p != null)
                {
                    // The rest of the path is forwarded to the selected proxy, and firstname is
                    // passed so the result can be tied back to that proxy.
                    p.Query(qq).ContinueWith(t => QueryComplete(query, t, firstname));
                    async = true;
                }
            }

            return async;
        }

        /// <summary>
        ///     Queries the self.
        /// </summary>
        /// <returns></returns>
        private MIResult QuerySelf()
        {
            return CreateResult()
                .WithRecordSet(MIRecordSetFactory.CreateSelf(GetSelfMI()))
                .WithRecordSet(GetCollectionsRS());
        }

        /// <summary>
        ///     Gets my self mi.
        /// </summary>
        /// <returns></returns>
        private MIEnumerator GetSelfMI()
        {
            return new MIEnumerator
            {
                Implementation = GetType().FullName,
                ManagementDomainID = MIManager.Instance.ManagementDomainID,
                OSVersion = Environment.OSVersion.VersionString,
                HostName = Environment.MachineName
            };
        }

        private Task<MIResult> QueryProcesses(QueryEvent e, MIQuery query)
        {
            // The array is materialized so the same task instances are awaited and then inspected.
            // Running the query again would send new queries.
            var queries = Connectors.Select(c => c.Query(query)).ToArray();

            return Task.WhenAll(queries).ContinueWith(
                t =>
                {
                    var result = CreateResult();
                    // Proxies whose query failed are left out instead of failing the whole result.
                    // If no proxies are connected, the result list is empty.
                    result.Results = queries.Where(q => q.Exception == null).Select(q => q.Result).ToList();
                    return result;
                });
        }

        /// <summary>
        ///     Gets my collections RS.
        /// </summary>
        /// <returns></returns>
        private MIRecordSet GetCollectionsRS()
        {
            return MIRecordSetFactory.CreateCollection(new MICollection("Connectors"));
        }

        /// <summary>
        ///     Gets my connectors (RS transpose) <see cref="MIRecordSet" />.
        /// </summary>
        /// <returns></returns>
        private MIRecordSet GetConnectorsRS()
        {
            // Only connected proxies are listed, ordered by key so the output order is stable.
            return MIRecordSetFactory.Create(
                "Connectors",
                Proxies
                    .Where(p => p.IsConnected)
                    .Select(p => ConvertToConnectorMI(p))
                    .OrderBy(p => p.SourceKey),
                MIRecordSetFlags.None);
        }

        /// <summary>
        ///     Converts to connector mi.
        /// </summary>
        /// <param name="p">The p <see cref="MINamedPipeProxy" />.</param>
        /// <returns></returns>
        private MIConnector ConvertToConnectorMI(MINamedPipeProxy p)
        {
            return new MIConnector
            {
                SourceKey = p.RemoteStatus?.ProgramName ?? p.PID.ToString(),
                ProcessID = p.PID,
                ProgramName = p.RemoteStatus?.ProgramName,
                MemorySize = p.Process.PrivateMemorySize64,
                ProcessName = p.Process.ProcessName,
                StartTime = p.StartTime
            };
        }

        /// <summary>
        ///     Populates this instance.
        /// </summary>
        public Task Populate() => QueueEvent(new PopulateEvent()).Task;

        /// <summary>
        ///     Populates data.
        /// </summary>
        private void PopulateWork()
        {
            Trace(Verbose, $"M4318-01: populate process filter {ProcessNameFilter.Quote()}.");

            // enumerate matching process proxies: construct & cache & start
            var processes = Process.GetProcesses().Where(p => ProcessFilter.IsMatch(p.ProcessName)).ToArray();

            foreach (var p in processes)
            {
                Trace(Verbose, $"-) {p.ProcessName.PadRight(50)} {p.Id}");
                // GetProxy creates and starts a proxy only for PIDs not seen before. Processes
                // already known are left unchanged.
                GetProxy(p.Id, p);
            }

            // remove any that are gone
            lock (_proxies)
            {
                // PIDs missing from this snapshot are treated as exited. Their proxies are removed
                // from the map before they are disposed.
                var affectedpids = new HashSet<int>(processes.Select(e => e.Id));
                // ToList materializes the keys so that entries can be removed from the dictionary
                // while looping.
                var graveyard = _proxies.Keys.Where(p => !affectedpids.Contains(p)).ToList();

                foreach (var pid in graveyard)
                {
                    Trace(ShowProxies, $"M4125-17: MI/NPE process {pid} closed ...");
                    var v = _proxies[pid];
                    _proxies.Remove(pid);
                    v.Dispose();
                }
            }
        }

        /// <summary>
        ///     Gets the pipe identifier pid.
        /// </summary>
        /// <param name="pid">The proccess identifier.</param>
        /// <returns>pipe name</returns>
        public static string GetPipeNameFromPID(int pid) => MIPipeNameGenerator.GetPipeName(pid);

        /// <summary>
        ///     Gets the proxies.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>filterd <see cref="MINamedPipeProxy" /> list.</returns>
        private IEnumerable<MINamedPipeProxy> GetProxies(Func<MINamedPipeProxy, bool> filter = null)
        {
            filter = filter ?? (_ => true);

            lock (_proxies)
            {
                // A copy is returned so callers can enumerate it outside the lock while the
                // dictionary keeps changing.
                return _proxies.Values.Where(filter).ToList();
            }
        }

        /// <summary>
        ///     Gets the proxy.
        /// </summary>
        /// <param name="pid">The proccess identifier.</param>
        /// <param name="process">The proccess <see cref="Process" />.</param>
        /// <returns><see cref="MINamedPipeProxy" />.</returns>
        private MINamedPipeProxy GetProxy(int pid, Process process)
        {
            MINamedPipeProxy entry;
            var added = false;

            lock (_proxies)
            {
                if (!_proxies.TryGetValue(pid, out entry))
                {
                    entry = new MINamedPipeProxy(pid, GetPipeNameFromPID(pid), process);
                    _proxies.Add(pid, entry);
                    Trace(ShowProxies, $"M4125-18: MI/NPE proxy {pid} created.");
                    added = true;
                }
            }

            // Subscribing and starting happen outside the lock, so any state-change callback that
            // fires during Start does not run while _proxies is held.
            if (added)
            {
                // State changes are marshalled back onto the event queue, so
                // ProcessProxyStateChanged runs alongside the other handlers under the same
                // processing rules.
                entry.StateChanged += (sender, args) => QueueEvent(new ProxyStateChangedEvent(entry));
                entry.Start();
            }

            return entry;
        }

        /// <summary>
        ///     Populate has it's own event to enable tracing and debugging means like logging and break points.
        /// </summary>
        private class PopulateEvent : StatefulObject.WaitableEventTaskBase<int>
        {
        }

        /// <summary>
        ///     Proxy state changed event.
        /// </summary>
        /// <see cref="ProcessProxyStateChanged" />
        private class ProxyStateChangedEvent : StatefulObject.EventBase
        {
            /// <summary>
            ///     Initializes a new instance of the <see cref="ProxyStateChangedEvent" />
            ///     class.
            /// </summary>
            /// <param name="proxy">The proxy.</param>
            public ProxyStateChangedEvent(MINamedPipeProxy proxy)
            {
                Proxy = proxy;
            }

            /// <summary>
            ///     The proxy.
            /// </summary>
            public readonly MINamedPipeProxy Proxy;
        }

        private class TickEvent : StatefulObject.EventBase
        {
            /// <summary>
            ///     Initializes a new instance of the <see cref="TickEvent" />
            ///     class.
            /// </summary>
            public TickEvent()
            {
            }
        }
    }
}
