/*
 * Runs a management-information client on the network. When it enters Connecting it sends a
 * service lookup, and each endpoint in the reply becomes a source entry bound on the adapter. Once
 * lookup has found sources it enters Running and registers with MIManager. A query goes through
 * the event queue. The empty path and "Sources" are answered locally, and a host name is forwarded
 * as a serialized relay request. That request is matched to its response by timestamp and
 * completes both the read and the originating query. Periodic ticks time out pending reads and
 * repeat the lookup.
 */
using BRIVOTEC.Components;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.MIF.Client;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using Common;
using Common.Stateful;
using MIF;
using MIF.Converters;
using MIF.Data;
using MIF.Data.RecordSets;
using MIF.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BRIVOTEC.MIF
{
    public class CubeMifClient : UserNetworkNode, ICubeMifClient, IMIFQueryContext
    {
        /// <summary>
        /// Pending reads keyed by request timestamp. A response's RequestTimestamp finds its entry,
        /// which is removed on response or after a 5 s timeout. Dictionary.Add throws if two
        /// requests share a timestamp.
        /// </summary>
        readonly Dictionary<DateTime, ReadEvent> _pendingrequests;
        /// <summary>
        /// One entry per service address, filled by ProcessSourceStatus. Its count decides the
        /// switch between Connecting and Running.
        /// </summary>
        readonly Dictionary<NetworkAddress, SourceEntry> _sources;
        /// <summary>
        /// Entries keyed by host name, added or removed only through EnableSource. The first query
        /// segment is looked up here. Access in this class is wrapped in lock(_sourcekeys) except
        /// GetSourcesRS.
        /// </summary>
        private readonly Dictionary<string, SourceEntry> _sourcekeys;
        /// <summary>
        /// Start requests wait here until entering Running completes them with no error, or
        /// entering Final completes them with ObjectDisposedException.
        /// </summary>
        private readonly WaitableEventQueue<StartEvent> _startwaiters;
        /// <summary>
        /// The service name is computed and traced on first access only, then reused for every
        /// lookup request.
        /// </summary>
        private readonly Lazy<string> _servicename;
        /// <summary>
        /// Set when a lookup reply has been processed. It starts at DateTime.MinValue, so the first
        /// tick already sends a new lookup.
        /// </summary>
        protected DateTime LastLookup { get; private set; }
        public string ManagementDomainID { get => MIManager.Instance.ManagementDomainID; }
        public string ServiceName { get => _servicename.Value; }

        public CubeMifClient(INetworkAdapter adapter) : base(adapter, null)
        {
            _pendingrequests = new Dictionary<DateTime, ReadEvent>();
            _sources = new Dictionary<NetworkAddress, SourceEntry>();
            _startwaiters = new WaitableEventQueue<StartEvent>();
            _sourcekeys = new Dictionary<string, SourceEntry>();
            _servicename = new Lazy<string>(ValidateServiceName);

            // Each queued event is dispatched to the handler registered for its type.
            AddHandler((Action<StartEvent>)ProcessStart);
            AddHandler((Action<QueryEvent>)ProcessQuery);
            AddHandler((Action<ReadEvent>)ProcessRead);
            AddHandler((Action<TickEvent>)ProcessTick);
            AddHandler((Action<SourceStatusEvent>)ProcessSourceStatus);
            AddHandler((Action<LookupCompletedEvent>)ProcessLookupCompleted);

            // Adapter ticks are turned into queued events, so timeout handling runs through the
            // same event processing as reads and lookups.
            adapter.Tick += (sender, args) => QueueEvent<TickEvent>(new TickEvent());
        }

        public override bool ShowIO => base.ShowIO || ClassTrace.IsTraceEnabled(typeof(CubeMifClientIOTraceFlags));
        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(CubeMifClientEventsTraceFlags));
        protected override bool Verbose => base.Verbose;
        /// <summary>
        /// Tick events are kept out of the event trace because they fire periodically.
        /// </summary>
        protected override bool ShouldShowEvent(object e) => (false == (e is TickEvent));
        protected void Check(bool condition)
        {
            if (false == condition)
            {
                throw new InvalidOperationException("E5180-01: CUBE/MI check failed.");
            }
        }

        private string ValidateServiceName()
        {
            var result = CubeMifConverter.GetServiceName(ManagementDomainID);
            Trace(t: true, f: "E5180-11: CUBE/MI using service-name " + result.Quote() + ".");
            return result;
        }

        /// <summary>
        /// The task finishes once the state reaches Running, or fails if starting is not allowed or
        /// the node reaches Final first.
        /// </summary>
        public Task Start() => QueueEvent(new StartEvent()).Task;
        public Task Populate() => QueueEvent(new PopulateEvent()).Task;

        /// <summary>
        /// Awaits the queued QueryEvent. Either outcome is traced under Verbose, and failures are
        /// rethrown with their stack trace preserved.
        /// </summary>
        public async Task<MIResult> Query(MIQuery query)
        {
            MIResult result;
            try
            {
                result = await QueueEvent(new QueryEvent(query)).Task;
                Trace(Verbose, "M5177-18: CUBE/MIF query " + query.Path.Select(e => e.Name).ToRootedPath().Quote() + " completed:", result.ToDebugString());
            }
            catch (Exception x)
            {
                Trace(Verbose, "W5181-02: CUBE/MIF query " + query.Path.Select(e => e.Name).ToRootedPath().Quote() + " failed:", x);
                throw x.PreserveStackTrace();
            }
            return result;
        }

        protected override bool OnResponseReceived(Message message)
        {
            bool result = false;
            // A response to one of this node's reads carries the timestamp of the request it
            // answers.
            if (_pendingrequests.TryGetValue(message.RequestTimestamp, out ReadEvent e))
            {
                _pendingrequests.Remove(message.RequestTimestamp);
                e.Response = message;
                // ReadComplete awaits copying the body, so it runs on a separate task rather than
                // in the receive path.
                Task.Factory.StartNew(() => ReadComplete(e));
                result = true;
            }
            else if (message is NetworkStatusMessage nes && nes.Contents.OfType<ServiceResolverElement>().Any())
            {
                result = ReceiveLookupResponse(nes);
            }
            else
            {
                Warning(true, f: "W4063-05: message [" + message + "] was unexpected, no corresponding request found.");
            }
            // Anything not handled above is passed to the base implementation.
            if (false == result)
            {
                result = base.OnResponseReceived(message);
            }
            return result;
        }

        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);

            // Entering Connecting always triggers a lookup; the reply later decides whether to
            // move to Running.
            if (snew is Connecting)
            {
                SendLookupRequest();
            }
            else if (snew is Running)
            {
                OnEnterRunning();
                // Waiters are released only after registration with MIManager.
                _startwaiters.Complete(null);
            }
            else if(snew is Final)
            {
                _startwaiters.Complete(new ObjectDisposedException(GetType().Name));
            }
        }

        private void OnEnterRunning()
        {
            MIManager.Instance.Register(this, new MISourceParameters { Key = ManagementDomainID });
        }

        private void SendLookupRequest()
        {
            SendRequest(CreateServiceLookupRequest(ServiceName));
        }

        private bool ReceiveLookupResponse(NetworkStatusMessage nes)
        {
            foreach (var reso in nes.Contents.OfType<ServiceResolverElement>())
            {
                // A null Endpoints list counts as empty, so a reply without endpoints still leads
                // to LookupCompletedEvent.
                foreach (var item in reso.Endpoints ?? Enumerable.Empty<ServiceEndpointDescriptor>())
                {
                    QueueEvent(new SourceStatusEvent(item));
                }
            }
            // This is queued after all the endpoint events from this reply.
            QueueEvent(new LookupCompletedEvent());
            return true;
        }

        private class Connecting : StatefulObject.StateBase { }

        private class Running : StatefulObject.StateBase { }

        private class StartEvent : StatefulObject.WaitableEventTaskBase<int> { }

        /// <summary>
        /// From Initial the node moves to Connecting, and in Connecting the request is parked in
        /// _startwaiters. In any other state, for example Running, an InvalidOperationException is
        /// caught and completes the request at once. If parking fails without an exception, the
        /// request is completed with a null error.
        /// </summary>
        private void ProcessStart(StartEvent e)
        {
            var result = false;
            Exception error = null;
            try
            {
                if (State is StatefulObject.Initial)
                {
                    SetState(new Connecting());
                }
                if (State is Connecting)
                {
                    result = _startwaiters.Enqueue(e);
                }
                else throw new InvalidOperationException("E4852-12: cannot start in state [" + State + "].");
            }
            catch (Exception x) { error = x; }
            if (false == result)
            {
                e.Complete(error);
            }
        }

        private class QueryEvent : StatefulObject.WaitableEventTaskBase<MIQuery, MIResult>
        {
            public MIQuery Query { get => Parameters; }
            public QueryEvent(MIQuery query) : base(query) { }
        }

        private class ReadEvent : StatefulObject.WaitableEventTaskBase<MIQuery, MIResult>
        {
            public NetworkAddress Address { get => Source.ServiceAddress; }
            public MIQuery Query { get => Parameters; }
            public SourceEntry Source { get; }
            public QueryEvent Trigger { get; }
            public Message Request { get; set; }
            public Message Response { get; set; }
            public ReadEvent(SourceEntry entry, QueryEvent trigger, MIQuery query) : base(query)
            {
                Source = entry ?? throw new ArgumentNullException(nameof(entry));
                Trigger = trigger;
            }
        }

        private class SourceStatusEvent : StatefulObject.EventBase
        {
            public ServiceEndpointDescriptor SEP { get; }
            public SourceStatusEvent(ServiceEndpointDescriptor sep)
            {
                SEP = sep;
            }
        }

        private class LookupCompletedEvent : StatefulObject.EventBase { }

        private class TickEvent : StatefulObject.EventBase { }

        private class PopulateEvent : StatefulObject.WaitableEventTaskBase<int> { }

        /// <summary>
        /// A true result means a ReadEvent will complete the query later. A false result means
        /// e.Result is already set, or the error is recorded, and the query is completed here.
        /// </summary>
        private void ProcessQuery(QueryEvent e)
        {
            bool result = false;
            Exception error = null;
            try
            {
                result = QueryDispatch(e);
            }
            catch (Exception x)
            {
                Warning(true, "W5180-10: CUBE/MI query dispatch error [" + x.GetType().Name + "]:", x);
                error = x;
            }
            if (false == result)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// The read is registered before sending, so a quick response can still find it by
        /// timestamp.
        /// </summary>
        private void ProcessRead(ReadEvent e)
        {
            e.Request = CreateRequest(e);
            _pendingrequests.Add(e.Request.Timestamp, e);
            SendRequest(e.Request);
        }

        /// <summary>
        /// For example, a read stamped 12:00:00 is still pending at 12:00:06. It is past the 5 s
        /// limit, so both the read and its triggering query fail with TimeoutException.
        /// </summary>
        private void ProcessTick(TickEvent e)
        {
            DateTime now = DateTime.UtcNow;
            // ToList takes a copy first because entries are removed from the dictionary inside the
            // loop.
            foreach (var read in _pendingrequests.Where(u => (u.Key.AddSeconds(5) < now)).Select(u => u.Value).ToList())
            {
                _pendingrequests.Remove(read.Request.Timestamp);
                var timeout = new TimeoutException("E4062-10: timeout waiting for MIF response.");
                read.Complete(timeout);
                read.Trigger?.Complete(timeout);
            }
            if (LastLookup.AddSeconds(10) < now)
            {   SendLookupRequest(); }
        }

        /// <summary>
        /// A new address creates and stores an entry, while a known address updates the existing
        /// one. Binding the endpoint and starting the entry happen in both cases.
        /// </summary>
        private void ProcessSourceStatus(SourceStatusEvent e)
        {
            NetworkAddress addr = e.SEP.ServiceAddress;
            if (false == _sources.TryGetValue(addr, out SourceEntry entry))
            {
                entry = new SourceEntry(this, e.SEP);
                _sources.Add(addr, entry);
                Trace(t: true, f: "M4122-10: CUBE/MI client source " + entry.Key.Quote() + " added:", e.SEP.ToDebugString());
            }
            else
            {
                entry.Update(e.SEP);
            }
            Adapter.Bind(e.SEP);
            entry.Start();
        }

        private void ProcessLookupCompleted(LookupCompletedEvent e)
        {
            LastLookup = DateTime.UtcNow;
            // Connecting moves to Running once at least one source is known. Running falls back to
            // Connecting when none are known, which sends a new lookup.
            if (State is Connecting bing && _sources.Count > 0)
            {
                SetState(new Running());
            }
            else if (State is Running bang && _sources.Count == 0)
            {
                SetState(new Connecting());
            }
        }

        private Message CreateRequest(ReadEvent e)
        {
            // With no service address, the request goes to the adapter's local address.
            var address = e.Address ?? Adapter.LocalAddress;
            var result = new RelayMessage
            {
                Type = new MessageType(MessageKind.ManagementInformation),
                Timestamp = TimestampFactory.GetNextTimestamp(),
                Recipient = address,
                Sender = Address,
            };
            // The query is serialized into a temporary stream, rewound, and copied into the
            // message body.
            using (var stream = new MemoryStream())
            {
                new MISerializer().Serialize(e.Query, stream);
                stream.Position = 0;
                stream.CopyTo(result.Body);
            }
            result.Body.Flush();
            return result;
        }

        /// <summary>
        /// An empty path returns this client's own record and a "Sources" collection. "Sources"
        /// lists the available sources. For another first segment, such as "hostA/x", the query
        /// looks up host "hostA" and forwards the nested query for the remaining segments. An
        /// unknown name throws NotSupportedException.
        /// </summary>
        private bool QueryDispatch(QueryEvent e)
        {
            bool result;
            var analyzer = new MIQueryAnalyzer(e.Query);

            Trace(Verbose, LogSeverity.Debug, "R5177-03: CUBE/MI client query " + analyzer.Path.Quote() + " dispatch ...");
            if (0 == analyzer.NumberOfSegments)
            {
                e.Result = CreateResult().WithRecordSet(GetSelfRS()).WithRecordSet(GetCollectionRS());
                result = false;
            }
            else
            {
                string name = analyzer.Names.First();
                switch (name)
                {
                    case "Sources":
                        e.Result = CreateResult().WithRecordSet(GetSourcesRS());
                        result = false;
                        break;
                    default:
                        SourceEntry entry;
                        bool found;
                        lock (_sourcekeys) { found = _sourcekeys.TryGetValue(name, out entry); }
                        if (found)
                        {
                            result = ReadRequestToSource(e, entry, analyzer.CreateNestedQuery());
                        }
                        else
                        {
                            throw new NotSupportedException("E4126-11: CUBE/MI client did not accept query " + analyzer.Path.Quote() + ".");
                        }
                        break;
                }
            }

            return result;
        }


        private bool ReadRequestToSource(QueryEvent e, SourceEntry entry, MIQuery query)
        {
            QueueEvent(new ReadEvent(entry, e, query));
            return true;
        }

        /// <summary>
        /// Builds one result, labelled with the source's host name or key. A relay response is
        /// decoded as a nested result, and transmission or service status responses become
        /// exceptions. On failure the summary goes into ErrorMessage, and the same result and error
        /// complete the read and, if present, its triggering query.
        /// </summary>
        private async void ReadComplete(ReadEvent e)
        {
            Exception error = null;
            var result = CreateResult();
            QueryEvent trigger = e.Trigger;
            var message = e.Response;
            var entry = e.Source;

            result.ContainerPath = entry.HostName ?? entry.Key;
            try
            {
                switch (message)
                {
                    case RelayMessage relay:
                        result = result.WithNestedResult(await ReadDecodeRelayResult(relay));
                        break;
                    case TransmissionStatusMessage tsm:
                        throw new TransmissionErrorException(tsm.StatusCode, tsm.ReasonText);
                    case ServiceStatusMessage ssm:
                        throw new ServiceStatusException(ssm.StatusCode, ssm.ErrorMessage);
                    default:
                        throw new ApplicationException("E4062-08: CUBE/MI client did not accept response message [" + message + "].");
                }
            }
            catch (Exception x)
            {
                error = x;
                Warning(true, "W4126-19: CUBE/MI client request to [" + entry.Key + "] failed:", x);
                result.ErrorMessage = x.ToSummaryString();
            }

            e.Result = result;
            e.Complete(error);

            if (trigger != null)
            {
                trigger.Result = result;
                trigger.Complete(error);
            }
        }

        /// <summary>
        /// Copy or decode failures are not thrown. They come back as a result with ErrorMessage
        /// set, so the read still completes without an error.
        /// </summary>
        private async Task<MIResult> ReadDecodeRelayResult(RelayMessage relay)
        {
            MIResult result;
            MemoryStream buffer;
            try
            {
                using (buffer = new MemoryStream())
                {
                    await relay.Body.CopyToAsync(buffer);
                    buffer.Position = 0;
                    result = (MIResult) new MISerializer().Deserialize(buffer);
                }
            }
            catch(Exception x)
            {
                result = new MIResult();
                result.ErrorMessage = x.ToSummaryString();
            }
            return result;
        }

        private MIResult CreateResult()
        {
            return new MIResult { Origin = GetType().Name };
        }

        private MIRecordSet GetSelfRS()
        {
            return MIRecordSetFactory.CreateSelf(
                new BRIVOTEC.MIF.Data.CubeMifClientMI
                {
                    LogicalAddress = Address.ToString(),
                    Implementation = GetType().AssemblyQualifiedName,
                }
            );
        }

        private MIRecordSet GetCollectionRS()
        {
            return MIRecordSetFactory.CreateCollection(
                new MICollection("Sources"));
        }

        private MIRecordSet GetSourcesRS()
        {
            // Only sources reporting IsAvailable are listed.
            return MIRecordSetFactory.Create("Sources", _sourcekeys.Values.Where(s => s.IsAvailable).Select(s => s.SourceMI));
        }

        /// <summary>
        /// Check throws when the call happens while events are being processed. The read is queued
        /// with no triggering query, so only this task receives the result.
        /// </summary>
        internal async Task<MIResult> QuerySource(SourceEntry entry, MIQuery query)
        {
            Check(false == IsProcessing);
            ReadEvent e;
            e = new ReadEvent(entry, null, query);
            var result = await QueueEvent(e).Task;
            return result;
        }

        /// <summary>
        /// Enabling stores the entry under its host name and replaces any entry with the same name.
        /// Disabling traces only when an entry was actually removed.
        /// </summary>
        internal void EnableSource(SourceEntry entry, bool enable)
        {
            lock (_sourcekeys)
            {
                if (enable)
                {
                    _sourcekeys[entry.HostName] = entry;
                    Trace(t: true, f: "M5180-08: CUBE/MI source " + entry.HostName.Quote() + " address " + entry.ServiceAddress + " added.");
                }
                else
                {
                    if(_sourcekeys.Remove(entry.HostName))
                    {
                        Trace(t: true, f: "M5180-08: CUBE/MI source " + entry.HostName.Quote() + " removed.");
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the adapter through the query-context interface.
        /// </summary>
        INetworkAdapter IMIFQueryContext.Adapter => Adapter;
    }
}
