/*
 * Runs a state machine that routes queries to adapter enumerators keyed by host name. Connect
 * queues a ConnectEvent, whose handler turns the destination text into a URI, builds a Destination
 * through the adapter factory, and queues a DestinationCreatedEvent that starts population and
 * enters Populating. As each population finishes, the destination leaves the _populating set; when
 * the set is empty the client enters Ready and requeues queries parked meanwhile. In Ready,
 * queries are routed by their first path segment to the client itself, to every destination, or to
 * one destination, while other states reject them.
 */
using Common;
using Common.Stateful;
using MIF.Abstract;
using IXRENIX.Abstract;
using MIF.Converters;
using MIF.Data;
using MIF.Data.RecordSets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MIF.Monitor
{
    /// <summary>
    /// Implements an MI client that is capable of communicating with queryable data source.
    /// </summary>
    public class MIClient : MISourceBase, IMIClient
    {
        #region Factory registration

        /// <summary>
        /// Runs before the first MIClient is created and registers the "pipe" scheme, so
        /// CreateDriver can build a named-pipe enumerator from the URI host and the parameters'
        /// program filter.
        /// </summary>
        static MIClient()
        {
            MIAdapterFactory.Instance.RegisterDriver("pipe", (u, p) =>
            {
                return new MINamedPipeEnumerator(u.Host, p.ProgramFilter);
            });
        }

        #endregion
        #region State Machine

        private class Populating : StateBase
        {
        }

        private class Ready : StateBase
        {
        }

        /// <summary>
        /// Completed by ProcessConnect with any error raised while normalizing the destination or
        /// creating its adapter, so callers awaiting Connect see failures through the task.
        /// </summary>
        protected class ConnectEvent : WaitableEventTaskBase<String>
        {
            public String Destination
            {
                get; private set;
            } // Network path to the instance of an MI adapter.

            public ConnectEvent(String destination)
            {
                Destination = destination;
            }
        }

        private class DestinationCreatedEvent : EventBase
        {
            public Destination Destination
            {
                get; private set;
            }

            public DestinationCreatedEvent(Destination destination)
            {
                Destination = destination;
            }
        }

        private class DestinationPopulatedEvent : EventBase
        {
            public Destination Destination
            {
                get; private set;
            }

            public DestinationPopulatedEvent(Destination destination)
            {
                Destination = destination;
            }
        }

        #endregion
        #region Destination

        /// <summary>
        /// Pairs an adapter enumerator with its URI and the lowercase host key it is stored under;
        /// Populate and Query forward to that enumerator, the latter through its IMISource
        /// interface.
        /// </summary>
        private class Destination
        {
            public Destination(Uri uri, String key, IMIEnumerator enumerator)
            {
                Location = uri ?? throw new ArgumentNullException("uri");
                Key = key ?? throw new ArgumentNullException("key");
                Enumerator = enumerator ?? throw new ArgumentNullException("enumerator");
            }

            public String Key
            {
                get;
                private set;
            }

            public DateTime LastPopulated
            {
                get; set;
            }

            public IMIEnumerator Enumerator
            {
                get; private set;
            }

            public Uri Location
            {
                get; private set;
            }
 
            public Task Populate()
            {
                return Enumerator.Populate();
            }

            public Task<MIResult> Query(MIQuery query)
            {
                return ((IMISource)Enumerator).Query(query);
            }
        }

        #endregion

        /// <summary>
        /// Keyed by the lowercase host name; entries are added only by GetDestination and this
        /// class never removes them.
        /// </summary>
        private readonly Dictionary<String, Destination> _destinations;
        /// <summary>
        /// Holds queries that arrive while Populating; OnStateChanged requeues them when Ready is
        /// entered.
        /// </summary>
        private readonly WaitableEventQueue<QueryEvent> _pendingqueries;
        /// <summary>
        /// Destinations whose Populate has started and not yet reported back; only an empty set
        /// lets Populating give way to Ready.
        /// </summary>
        private readonly HashSet<Destination> _populating;

        public String ProgramFilter
        {
            get;
            private set;
        }

        public MIClient(String programfilter = null)
        {
            ProgramFilter = programfilter;

            _destinations = new Dictionary<string, Destination>();
            _pendingqueries = new WaitableEventQueue<QueryEvent>();
            _populating = new HashSet<Destination>();

            AddHandler<ConnectEvent>(ProcessConnect);
            AddHandler<DestinationCreatedEvent>(ProcessDestinationCreated);
            AddHandler<DestinationPopulatedEvent>(ProcessPopulateComplete);
            AddHandler<QueryEvent>(ProcessQuery);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);

            if (snew is Ready)
            {
                // Each parked query is queued again, so ProcessQuery sees it under Ready and
                // routes it.
                _pendingqueries.Requeue(e => QueueEvent(e)); // Process pending queries.
            }
        }

        private void ProcessConnect(ConnectEvent e)
        {
            Exception error = null;

            try
            {
                Uri key = NormalizeDestinationKey(e.Destination);
                // A host that is already known returns its existing destination, so repeated
                // connects to one host create a single adapter; the event completes without
                // waiting for population.
                GetDestination(key, true);
            }
            catch(Exception ex)
            {
                error = ex;
            }
 
            e.Complete(error);
        }

        private void ProcessDestinationCreated(DestinationCreatedEvent e)
        {
            Destination d = e.Destination;

            // Add keeps a second Populate from starting for the same destination. The continuation
            // runs whether Populate succeeds or fails, so a failed population still removes the
            // destination from _populating.
            if (_populating.Add(d))
            {
                d.Populate() // New destination populate request.
                    .ContinueWith(t => QueueEvent(new DestinationPopulatedEvent(d)));
                
                // Only Initial and Ready move to Populating; while already Populating the state
                // stays as is, and in Final population runs with no state change.
                if (State is Initial || State is Ready)
                {
                    SetState(new Populating());
                }
            }
        }

        private void ProcessPopulateComplete(DestinationPopulatedEvent e)
        {
            Destination d = e.Destination;
            if (_populating.Remove(d)) // Check that this is a destination populate complete.
            {
                // Ready is set while Populating only once no destinations remain in
                // _populating.
                if (State is Populating && _populating.Count == 0) // See if this is the last populate complete event.
                {
                    SetState(new Ready()); // All destinations are fetched and it's ready to service queries.
                }
                // Else populate complete came for one of the destinations that was manually connected.
            }
        }

        private void ProcessQuery(QueryEvent e)
        {
            // Outstanding marks events that are completed later, by a routed query's continuation
            // or after being parked; when it stays false the event is completed here, carrying any
            // error caught below.
            bool outstanding = false;
            Exception error = null;

            try
            {
                if (State is Ready)
                {
                    outstanding = QueryRouting(e);
                }
                else
                if (State is Populating)
                {
                    // The queue's return value decides whether the event is left open or completed
                    // at once below.
                    outstanding = _pendingqueries.Enqueue(e); // Enqueue if outstanding.
                }
                else
                {
                    // States other than Ready and Populating, such as Initial before any connect
                    // or Final after dispose, reject queries.
                    throw new InvalidOperationException("E4108-02: MI client query not possible in state [" + State + "].");
                }
            }
            catch(Exception ex)
            {
                error = ex;
            }

            if (!outstanding)
            {
                e.Complete(error);
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            // Repeated DisposeEvents leave an existing Final state untouched.
            if (!(State is Final))
            {
                SetState(new Final());
            }
        }
 
        public Task Connect(String destination)
        {
            // Only queues the event; the returned task finishes once ProcessConnect has run, not
            // when the destination has been populated.
            return QueueEvent(new ConnectEvent(destination)).Task;
         }

        private Destination CreateDestination(String key, Uri uri)
        {
            // The client's program filter reaches the adapter through these parameters; an
            // unregistered URI scheme makes CreateDriver throw NotSupportedException, which
            // ProcessConnect reports.
            MIAdapterParameters p = new MIAdapterParameters();
            p.ProgramFilter = ProgramFilter;
            IMIEnumerator e = MIAdapterFactory.Instance.CreateDriver(uri, p);
            Destination d = new Destination(uri, key, e);
            return d;
        }
        private static IMIEnumerator CreateNamedPipeDestination(Uri uri)
        {
            return new MINamedPipeEnumerator(uri.Host, null);
        }
       
        private Destination GetDestination(Uri uri, bool createif = false)
        {
            String key = uri.Host.ToLower();
            Destination d;
            // Without createif a missing key returns null. A new destination is stored before
            // DestinationCreatedEvent is queued, so population starts on a later event rather than
            // inside this call.
            if (!_destinations.TryGetValue(key, out d) && createif)
            {
                d = CreateDestination(key, uri);
                _destinations.Add(key, d);

                Trace(Verbose, "M4857-04: destination " + key.Quote() + " -> [" + d + "].");

                QueueEvent(new DestinationCreatedEvent(d));
            }

            return d;
        }

        /// <summary>
        /// Matches the exact key; since stored keys are lowercase, a segment name only matches in
        /// lowercase.
        /// </summary>
        private Destination GetDestinationByKey(String key)
        {
            Destination d;
            _destinations.TryGetValue(key, out d);
            return d;
        }

        private Boolean QueryRouting(QueryEvent e)
        {
            Boolean outstanding = false;

            MIQueryAnalyzer a = new MIQueryAnalyzer(e.Parameters);
            Trace(ShowIO, "M4107-07: MI <==== query " + a.Path.Quote() + ":", a.Query.ToDebugString()); // Notify client requested query details.

            // With no path segments the query targets the client itself and gets its single
            // "Destinations" collection.
            if (a.NumberOfSegments == 0)
            {
                e.Result = QuerySelf(); // Self query.
            }
            else
            {
                MISegment first = a.Segments.First();

                MIQuery q = a.CreateNestedQuery();

                // A lone "Destinations" segment lists the destinations at once; with further
                // segments the nested query goes to every destination and the event stays open.
                // Any other first segment is taken as a destination key, e.g. a first segment
                // named box sends the nested query to the destination keyed "box".
                switch(first.Name) // Segment name filter.
                {
                    case "Destinations":
                        if (a.NumberOfSegments == 1)
                        {
                            e.Result = CreateResult(null).WithRecordSet(GetDestinationsRS());
                        }
                        else
                        {
                            QueryDestinations(_destinations.Values, q)
                                .ContinueWith(t => QueryComplete(e, t));
                            outstanding = true;
                        }
                        break;
                    default:
                        Destination d = GetDestinationByKey(first.Name);
                        if (d != null)
                        {
                            d.Query(q).ContinueWith(t => QueryComplete(e, t, d.Key));
                            outstanding = true;
                        }
                        else
                        {
                            // ProcessQuery catches this and completes the event with it.
                            throw new ArgumentException("E4106-40: MI client segment " + first.Name.Quote() + " was not accepted.");
                        }
                        break;
                }
            }

            return outstanding;
        }

        private MIResult CollectResults(String cpath, Task<MIResult[]> t, Task<MIResult>[] queries)
        {
            MIResult result = CreateResult(cpath);

            // Keeps only results of queries that ran to completion; ErrorMessage comes from the
            // combined task's exception, or is null when it did not fault.
            result.Results = queries.Where(q => q.Status == TaskStatus.RanToCompletion).Select(q => q.Result).ToList(); // Valid results.
            result.ErrorMessage = t.Exception?.ToSummaryString();

            return result;
        }

        private MIResult QuerySelf()
        {
            MIResult result = CreateResult(null).WithRecordSet(GetCollectionsRS());
            return result;
        }

        private Task<MIResult> QueryDestinations(IEnumerable<Destination> dlist, MIQuery query)
        {
            // Each destination's continuation turns a faulted or canceled query into a result
            // carrying the error under that destination's key, and stamps successful results with
            // the key as ContainerPath, so one failing destination does not drop the others.
            var dresults = dlist.Select // Queries for all destinations.
               (d => d.Query(query).ContinueWith(t=> // Query the destination.
               {
                   MIResult result;

                   if (t.Status == TaskStatus.RanToCompletion)
                   {
                       result = t.Result;
                       result.ContainerPath = d.Key;
                   }
                   else
                   {
                       result = CreateResult(d.Key);
                       result.ErrorMessage = t.Exception?.ToSummaryString();
                   }

                   return result;
               })).ToArray();

            // ToArray above starts every destination query at once; WhenAll waits for all of them
            // before CollectResults builds the combined result.
            return Task.WhenAll(dresults) // All queries completed.
                .ContinueWith(t => CollectResults(null, t, dresults));
        }

        private MIRecordSet GetCollectionsRS()
        {
            return MIRecordSetFactory.CreateCollection(new[] { new MICollection("Destinations") });
        }

        private MIRecordSet GetDestinationsRS()
        {
            // One record per known destination, converted by ConvertToMI.
            MIRecordSet results = MIRecordSetFactory.Create("Destinations", _destinations.Values.Select(ConvertToMI), MIRecordSetFlags.None);
            return results;
        }

        private MIDestination ConvertToMI(Destination argument)
        {
            MIDestination result = new MIDestination();

            result.Key = argument.Key;
            // Kind is the enumerator's runtime type name, and Status is the fixed text "connected"
            // whatever state the destination is in.
            result.Kind = argument.Enumerator.GetType().Name;
            result.Status = "connected";
            result.Scheme = argument.Location.Scheme; // pipe
            result.Location = argument.Location.ToString(); // pipe://machine
            result.ManagementDomainID = MIManager.Instance.ManagementDomainID;

            return result;
        }
        private Uri NormalizeDestinationKey(String argument)
        {
            switch(argument)
            {
                 case ".": case null: argument = "pipe://" + Environment.MachineName; break;
            }

            // Only absolute URIs with a host are accepted; a bare name such as "box" fails here
            // because it has no scheme.
            if (!Uri.TryCreate(argument, UriKind.Absolute, out Uri result))
            {
                throw new ArgumentException("E4865-24: MI adapter URI " + argument.Quote() + " parsing failed.");
            }

            if (String.IsNullOrEmpty(result.Host))
            {
                throw new ArgumentException("E4865-25: MI adapter URI " + argument.Quote() + " malformed, missing hostname.");
            }

            return result;
        }
    }
}
