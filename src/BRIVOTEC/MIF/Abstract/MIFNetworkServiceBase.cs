/*
 * Runs a network service that publishes itself through the adapter's dispatcher and answers MIF
 * queries carried in relay messages. Start queues a StartEvent, and its handler moves Initial to
 * Starting, which queues an EnableEvent that registers with the dispatcher and sends a publication
 * request. The response returns through Transact as a PublicationStatusEvent that moves Starting
 * to Running or Failed. Adapter ticks republish while Running and retry from Failed after
 * ServiceRetryInterval. Relay requests are deserialized and answered by the lazily acquired
 * source, and the serialized result is written to the response body.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Services.Abstract;
using BRIVOTEC.Security;
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using CommonMessages = BRIVOTEC.Network.Logical.Messages;

namespace BRIVOTEC.MIF.Abstract
{
    /// <summary>
    /// Abstract MIF network service.
    /// </summary>
    public abstract class MIFNetworkServiceBase
        :
        NetworkServiceBase
    {
        /// <summary>
        /// Supplies the MIF source that answers relay queries. It is called at most once, on the
        /// first read of Source, through the Lazy created in the constructor.
        /// </summary>
        protected abstract global::MIF.IMISource AcquireSource();
        /// <summary>
        /// Queued by Start. Its task is completed either directly in ProcessStart or, while it
        /// waits in the start queue, from OnEnterState.
        /// </summary>
        protected class StartEvent
            :
            WaitableEventTaskBase<int>
        {

        }

        /// <summary>
        /// Seconds after the last publication request before a tick in Running sends another one.
        /// </summary>
        public const double PublicationInterval = 55.0;

        public MIFNetworkServiceBase(INetworkAdapter adapter)
            : base(adapter)
        {
            // Wrapping AcquireSource in a Lazy keeps the abstract call out of the constructor, so
            // the source is created only when a relay query first reads Source.
            this._source = new Lazy<global::MIF.IMISource>(AcquireSource);

            this.AddHandler<StartEvent>(this.ProcessStart);
            this.AddHandler<EnableEvent>(this.ProcessEnable);
            this.AddHandler<ConnectionStatusEvent>(this.ProcessConnectionStatus);
            this.AddHandler<PublicationStatusEvent>(this.ProcessPublicationStatus);
            this.AddHandler<ErrorEvent>(this.ProcessError);
            this.AddHandler<TickEvent>(this.ProcessTick);

            // The adapter callbacks only queue events, so tick and connection handling go through
            // the same handler dispatch as every other event.
            adapter.Tick += (sender, args) => this.QueueEvent(new TickEvent());
            adapter.ConnectionChange += (sender, args) => this.QueueEvent(new ConnectionStatusEvent());
        }

        protected class EnableEvent : EventBase
        {

        }
        protected class ConnectionStatusEvent : EventBase
        {

        }
        protected class PublicationStatusEvent : EventBase
        {
            public Exception Error { get; }
            public DateTime Timestamp { get; }

            public PublicationStatusEvent(Exception error, DateTime ts)
            {
                this.Error = error;
                this.Timestamp = ts;
            }
        }
        protected class TickEvent : EventBase
        {

        }

        /// <summary>
        /// Set on each adapter connection change. A value later than LastPublished lets a tick
        /// republish before the interval is up.
        /// </summary>
        protected DateTime LastConnectionStatus { get; private set; }

        /// <summary>
        /// Timestamp of the last successful publication response, compared with the request and
        /// connection times to find unanswered changes.
        /// </summary>
        protected DateTime LastPublished { get; private set; }

        /// <summary>
        /// Timestamp of the last publication request sent. Together with PublicationInterval it
        /// decides when the next periodic republish is due.
        /// </summary>
        protected DateTime LastPublicationRequestSent { get; private set; }

        protected DateTime LastPublicationFailedTime { get; private set; }

        protected class ErrorEvent
        {
            public Exception Error { get; }

            public ErrorEvent(Exception ex)
            {
                this.Error = ex;
            }
        }

        private class Starting
            :
            StateBase
        {

        }

        private class Running
            :
            StateBase
        {

        }

        private class Failed
            :
            StateBase
        {
            public Exception Error { get; }
            /// <summary>
            /// Stamped when the state object is created. ProcessTick measures the retry delay from
            /// it, so each new Failed instance restarts that delay.
            /// </summary>
            public DateTime TimeEntered { get; }

            public Failed(Exception error)
            {
                this.Error = error;
                this.TimeEntered = DateTime.UtcNow;
            }
        }

        public string ManagementDomainID => global::MIF.MIManager.Instance.ManagementDomainID;

        private readonly Lazy<global::MIF.IMISource> _source;

        protected global::MIF.IMISource Source => this._source.Value;

        /// <summary>
        /// Holds StartEvents that arrive while Starting, so they can be completed when OnEnterState
        /// reaches Starting, Failed or Final.
        /// </summary>
        private readonly WaitableEventQueue<StartEvent> _startwaiters = new WaitableEventQueue<StartEvent>();

        public virtual BindScope Scope => BindScope.Local;

        public string ServiceName => CubeMifConverter.GetServiceName(this.ManagementDomainID);

        /// <summary>
        /// Seconds spent in Failed before a tick moves the service back to Starting.
        /// </summary>
        public double ServiceRetryInterval => 30D;

        protected virtual bool ShowVerbose =>
            ClassTrace.IsTraceEnabled(typeof(Diagnostics.CubeMifServiceVerboseTraceFlag));

        protected virtual bool ShowIO =>
            ClassTrace.IsTraceEnabled(typeof(Diagnostics.CubeMifServiceIOTraceFlag));

        protected override bool ShowEvents =>
            ClassTrace.IsTraceEnabled(typeof(Diagnostics.CubeMifServiceEventsTraceFlag));

        protected override bool ShowState =>
            ClassTrace.IsTraceEnabled(typeof(Diagnostics.CubeMifServiceStateTraceFlag));

        protected override bool ShowUnprocessed => true;

        /// <summary>
        /// Turns a false condition into an ApplicationException, which ReceiveRelayRequest catches
        /// and returns to the caller as an error result.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ApplicationException(message ?? "E4126-16: CUBE/MI service check failed.");
            }
        }
        protected void TraceIO(string prefix, Message message)
        {
            if (this.ShowIO)
            {
                Log
                    .Create(LogSeverity.Trace)
                    .WithHeader("[{0,-30}] {1,-5} {2}-{3}-{4} [{5,-30}]:", this, prefix, message.Sender, message.Recipient, message.Timestamp.Ticks, message)
                    .WithData(ObjectDebugFormatter.ToDebugString(message))
                    .Submit();
            }
        }

        protected bool WasRegistered { get; private set; } = false;

        /// <summary>
        /// Entering Starting completes the held waiters without error and queues EnableEvent to
        /// register and publish. Entering Failed completes them with its error, and entering Final
        /// completes them with ObjectDisposedException.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Starting)
            {
                this._startwaiters.Complete();
                this.QueueEvent(new EnableEvent());
            }
            else if (this.State is Failed failed)
            {
                this._startwaiters.Complete(failed.Error);
            }
            else if (this.State is Final)
            {
                this._startwaiters.Complete(new ObjectDisposedException(this.GetType().Name));
            }
        }
        private void ProcessStart(StartEvent e)
        {
            var complete = true;
            Exception e0 = null;

            try
            {
                // Only a start from Initial changes state. In Starting the event waits in the
                // queue, in Running it is completed at once, and in any other state it is
                // completed with the error below.
                if (this.State is Initial)
                {
                    this.SetState(new Starting());
                }

                if (this.State is Starting)
                {
                    complete = this._startwaiters.Enqueue(e);
                }
                else if (!(this.State is Running))
                {
                    throw new InvalidOperationException("E4852-10: can not start in state [" + this.State + "].");
                }
            }
            catch (Exception ex)
            {
                e0 = ex;
            }

            // The event is completed here when the service is already Running, when starting fails
            // with an error, or when the waiter queue newly holds it; an event it held already is
            // completed later from OnEnterState.
            if (complete)
            {
                e.Complete(e0);
            }
        }
        private void ProcessEnable(EnableEvent e)
        {
            try
            {
                if (this.State is Starting)
                {
                    // Registration happens once per instance. A retry from Failed back to Starting
                    // queues another EnableEvent, and this flag keeps the service from being
                    // registered twice.
                    if (!this.WasRegistered)
                    {
                        if (this.Adapter.TryGetService(out BRIVOTEC.Network.Abstract.IServiceDispatcher dispatcher))
                        {
                            dispatcher.RegisterService(this, this.MessageSelector);
                            this.WasRegistered = true;
                        }
                        else
                        {
                            throw new NotSupportedException("E4121-02: CUBE dispatcher unavailable.");
                        }
                    }

                    this.SendPublicationRequest(LogSeverity.Debug);
                }
                else
                {
                    this.ReportUnhandledEvent(e);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including a missing dispatcher, becomes an ErrorEvent. That
                // moves the service to Failed, where ticks retry after ServiceRetryInterval.
                this.Warning(true, "M4126-21: CUBE service MIF initialization failed [" + ex.GetType().Name + "].", ex);
                this.QueueEvent(new ErrorEvent(ex));
            }
        }
        private void ProcessConnectionStatus(ConnectionStatusEvent e)
        {
            this.LastConnectionStatus = UniqueTimeSource.GetUniqueTime();
        }
        private void ProcessPublicationStatus(PublicationStatusEvent e)
        {
            // Only Starting changes state on a response: success moves to Running and an error
            // moves to Failed. In Running, a failed republish is only recorded and the service
            // keeps running.
            if (this.State is Starting)
            {
                if (e.Error is null)
                {
                    this.LastPublished = e.Timestamp;
                    this.SetState(new Running());
                }
                else
                {
                    this.Warning(true, "M4126-20: CUBE/MI service publication failed [" + e.Error.GetType().Name + "] while starting:", e.Error);
                    this.LastPublicationFailedTime = DateTime.UtcNow;
                    this.SetState(new Failed(e.Error));
                }
            }
            else if (this.State is Running)
            {
                if (e.Error is null)
                {
                    this.LastPublished = e.Timestamp;
                }
                else
                {
                    this.LastPublicationFailedTime = DateTime.UtcNow;
                }
            }
            else
            {
                this.ReportUnhandledEvent(e);
            }
        }
        private void ProcessTick(TickEvent e)
        {
            if (this.State is Failed failed)
            {
                // Example: with Failed entered at t=0 s, ticks up to t=30 s do nothing. The first
                // tick after that re-enters Starting, which queues EnableEvent and publishes
                // again.
                if (failed.TimeEntered.AddSeconds(this.ServiceRetryInterval) < DateTime.UtcNow)
                {
                    this.SetState(new Starting());
                }
            }
            else if (this.State is Running)
            {
                if (this.ShouldSendPublicationRequest(out var severity))
                {
                    this.SendPublicationRequest(severity);
                }
            }
        }
        /// <summary>
        /// Sends for either of two reasons. Either the periodic interval has passed, or the
        /// connection changed after the last publication and no request has gone out since that
        /// publication.
        /// </summary>
        private bool ShouldSendPublicationRequest(out LogSeverity severity)
        {
            var now = DateTime.UtcNow;
            bool send;

            severity = LogSeverity.Verbose;
            // True when the last request is newer than the last successful publication, meaning a
            // request sent since that publication is still unanswered.
            var published = this.LastPublished < this.LastPublicationRequestSent;

            if (this.LastPublicationRequestSent.AddSeconds(PublicationInterval) < now)
            {
                send = true;
            }
            else if (
                this.LastPublished < this.LastConnectionStatus &&
                false == published
                )
            {
                // Example: LastPublished 100 s, LastConnectionStatus 120 s,
                // LastPublicationRequestSent 90 s and now 130 s. Since 90+55 is not before 130,
                // the first branch fails. But 100 < 120 and 100 is not below 90, so a request goes
                // out at Trace severity.
                severity = LogSeverity.Trace;
                send = true;
            }
            else
            {
                send = false;
            }

            return send;
        }

        private void ProcessError(ErrorEvent e)
        {
            // Ignoring errors while already Failed keeps TimeEntered unchanged, so repeated errors
            // do not push back the retry.
            if (!(this.State is Failed))
            {
                this.SetState(new Failed(e.Error));
            }
        }

        /// <summary>
        /// Relay requests are answered asynchronously through SendResponse and add nothing to the
        /// returned sequence. Publication responses feed the state machine, and everything else
        /// goes to the base class.
        /// </summary>
        public override IEnumerable<Message> Transact(Message inbound)
        {
            var outbound = Enumerable.Empty<Message>();

            this.TraceIO(prefix: "mif_>", inbound);
            if (inbound is RelayMessage request && request.IsRequest)
            {
                this.ReceiveRelayRequest(request);
            }
            else if (inbound is CommonMessages.NetworkStatusMessage response && response.IsResponse)
            {
                outbound = this.ReceivePublicationResponse(response);
            }
            else
            {
                outbound = base.Transact(inbound);
            }

            // ReceivePublicationResponse is an iterator, so its body runs only when enumerated;
            // that body clears the pending request and queues the status event. ToList runs it
            // exactly once here, before tracing and returning.
            outbound = outbound.ToList();
            foreach (var reply in outbound)
            {
                this.TraceIO(prefix: "<_mif", reply);
            }

            return outbound;
        }

        /// <summary>
        /// Keeps the periodic ticks out of the event trace.
        /// </summary>
        protected override bool ShouldShowEvent(object e) => !(e is TickEvent);

        protected override void SendResponse(Message message)
        {
            // Only an unset timestamp is replaced, so a response that already carries one keeps
            // it.
            message.Timestamp = default(DateTime) == message.Timestamp ? TimestampFactory.GetNextTimestamp() : message.Timestamp;
            this.TraceIO(prefix: "<_mif", message);
            base.SendResponse(message);
        }

        /// <summary>
        /// The returned task finishes when the queued StartEvent is completed, either right away or
        /// when the start waiters are completed on a later state change.
        /// </summary>
        public Task Start() => ((WaitableEventTask<int>)this.QueueEvent(new StartEvent())).Task;

        private void SendPublicationRequest(LogSeverity severity)
        {
            var request = this.CreateServicePublishRequest(this.ServiceName, false, this.Scope);

            this.Trace(this.ShowVerbose, severity, "R5177-13: CUBE/MI publish service " + this.ServiceName.Quote() + " ...");
            // Recording the request's own timestamp gives ShouldSendPublicationRequest the value
            // it compares against LastPublished and the interval.
            this.LastPublicationRequestSent = request.Timestamp;

            this.SendRequest(request);
        }
        private IEnumerable<Message> ReceivePublicationResponse(CommonMessages.NetworkStatusMessage response)
        {
            Diagnostics.DebugVerifier.Assert(response.IsResponse);

            var sr = response.Contents.OfType<ServiceResolverElement>().FirstOrDefault();
            Exception error;

            // A missing resolver element and a nonzero status code both count as failure. Only an
            // element with status 0 gives a null error, and so a successful publication.
            if (sr is null)
            {
                error = new ApplicationException("E5177-14: publication response data missing.");
            }
            else if (sr.StatusCode != 0)
            {
                error = new ApplicationException("E4122-06: service publication failed (" + sr.StatusCode + "): " + sr.ErrorMessage);
            }
            else
            {
                error = null;
            }

            this.ClearPendingRequest(response.RequestTimestamp);
            this.QueueEvent(new PublicationStatusEvent(error, response.Timestamp));
            yield break;
        }
        /// <summary>
        /// Because this method is async void, control returns to Transact at the first await.
        /// Errors before sending are folded into the result instead of being thrown.
        /// </summary>
        private async void ReceiveRelayRequest(RelayMessage request)
        {
            // this routine receives relay requests containing MIF query
            // requests and returns the resulting MIResult to the caller.
            var buffer = new System.IO.MemoryStream();
            var response = RelayMessage.CreateResponse(request);

            response.Type = request.Type;
            global::MIF.MIResult output;

            try
            {
                this.Check(request.IsRequest);

                await request.Body.CopyToAsync(buffer);
                buffer.Position = 0;

                var input = new global::MIF.Serialization.MISerializer().Deserialize(buffer);

                switch (input)
                {
                    case global::MIF.MIQuery query:
                        output = await this.Source.Query(query);
                        break;

                    case null:
                        throw new ArgumentException("E4126-18: CUBE/MI service request was missing content.");

                    default:
                        throw new NotSupportedException("E4126-17: CUBE/MI service did not support [" + input + "].");
                }
            }
            catch (Exception ex)
            {
                // Any failure in reading, deserializing or querying still produces a reply: an
                // MIResult carrying the exception summary, with this service's type name as its
                // origin.
                this.Warning("W4062-04: CUBE/MI network service error [" + ex.GetType().Name + "]: " + ex.Message, ex);
                output = new global::MIF.MIResult();
                output.ErrorMessage = ex.ToSummaryString();
                output.Origin = this.GetType().FullName;
            }
            finally
            {
                buffer.Dispose();
            }

            try
            {
                // The response is handed to SendResponse before its body is written. The
                // serialized result is then copied into response.Body and flushed, and failures
                // here are only logged.
                this.SendResponse(response);
                using (buffer = new MemoryStream())
                {
                    new global::MIF.Serialization.MISerializer().Serialize(output, buffer);
                    buffer.Position = 0;
                    await buffer.CopyToAsync(response.Body);
                }
                response.Body.Flush();
            }
            catch (Exception ex)
            {
                this.Warning("W5189-15: CUBE/MI response sending failed:", ex);
            }
        }

        /// <summary>
        /// Given to the dispatcher at registration. Relay messages are taken only if they are of
        /// the ManagementInformation kind, and other messages only if they answer a request still
        /// pending here.
        /// </summary>
        private bool MessageSelector(Message message)
        {
            bool selected;

            if (message is RelayMessage relay)
            {
                selected = relay.Type.Kind == MessageKind.ManagementInformation;
            }
            else
            {
                selected = message.IsResponse && null != this.GetPendingRequest(message.RequestTimestamp);
            }
            return selected;
        }
    }
}
