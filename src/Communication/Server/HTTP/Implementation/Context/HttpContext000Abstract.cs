/*
 * Declares the shared base of an HTTP connection context: a per-instance connection ID, trace
 * switches and logging helpers, the I/O state classes and internal event classes that drive the
 * context's state machine, and the abstract hooks that concrete layers implement. Event objects
 * are handed to the abstract QueueEvent, and the abstract On… and Start… members are the points
 * where subclasses react to execution, sending and cleanup. Request IDs are numbered per context,
 * while connection IDs come from one counter shared by all instances. Performance events are
 * optional and return null when monitoring is disabled; the clear and add-key helpers accept that
 * null.
 */
namespace Communication.Server.HTTP.Implementation.Context
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Net;
    using System.Web;
    using System.Threading;
    using Common;
    using Common.Stateful;
    using Common.Statistics;
    using Interfaces.HTTP;
    using Abstract;
    using Diagnostics;

    public abstract partial class HttpContext000Abstract : HttpContextLocal, IHttpContextToResponse
    {
        //= Constants

        protected enum Event
        {
            RequestHiWater,
            RequestLowWater,
            ExecuteInitiate,
            ExecuteSchedule,
            ServerBusy,
            IdleTimeout,
            ExecuteAsyncStart,
            ExecuteAsyncWait
        }

        //= Fields

        private static int _seqseed;

        /// <summary>
        /// Counts requests on this connection only; GetNextRequestID increments it, so the first
        /// request gets 1.
        /// </summary>
        private int _requestsequence;
        /// <summary>
        /// Connection ID taken from the static _seqseed counter in the constructor and exposed
        /// through ID.
        /// </summary>
        private int _sequence;

        /// <summary>
        /// Prepended to every performance key passed to CreatePerformanceEvent and
        /// PerformanceEventAddKey.
        /// </summary>
        private const string PerformanceEventPrefix = "Server.HTTP.Session.";

        //= Properties

        protected abstract HttpLocalRequest Q { get; }

        protected abstract HttpLocalResponse R { get; }

        protected virtual bool CanClose => true;

        public sealed override int ID => _sequence;

        public virtual bool DisablePerformanceMonitoring { get; }
        public abstract double Duration { get; }

        public override HttpRequestBase Request =>  this.Q;

        public override HttpServerUtilityBase Server => this.S;

        public abstract Readers.HttpRequestReader Reader { get; }

        protected abstract bool IsContentReaderCompleted { get; }

        protected abstract bool IsProtocolSwitching { get; }

        public abstract Stream IO { get; }

        protected abstract bool ShouldCloseConnection { get; }

        public override EndPoint ClientIP => this.Client.Client.RemoteEndPoint;

        public override EndPoint ServerIP => this.Client.Client.LocalEndPoint;

        public abstract HttpServerClientInfo Info { get; }

        protected abstract bool IsHiWater { get; }

        //= Construction

        protected HttpContext000Abstract()
        {
            // Interlocked.Increment on the static seed gives each new context a distinct ID even
            // when contexts are created concurrently; the first context gets 1.
            _sequence = Interlocked.Increment(ref _seqseed);
        }

        //= Context

        protected bool Verbose          => this.S.Verbose;

        protected bool ShowEvents       => ClassTrace.IsTraceEnabled(typeof(HttpContextEventsTraceFlag));
        protected bool ShowState        => ClassTrace.IsTraceEnabled(typeof(HttpContextStateTraceFlag));
        public override bool ShowHeaders     => ClassTrace.IsTraceEnabled(typeof(HttpServerHeadersTraceFlag));
        internal bool ShowData          => ClassTrace.IsTraceEnabled(typeof(HttpServerDataTraceFlag));
        public override bool ShowSummary     => ClassTrace.IsTraceEnabled(typeof(HttpServerSummaryTraceFlag));
        internal bool ShowContext       => ClassTrace.IsTraceEnabled(typeof(HttpServerContextTraceFlag));
        internal bool ShowTimers        => false;
        internal bool ShowCertificates  => ClassTrace.IsTraceEnabled(typeof(HttpServerCertificatesTraceFlag));
        /// <summary>
        /// Warnings show if the warnings flag is on, or if either the server's Verbose setting or
        /// the verbose trace flag is on.
        /// </summary>
        internal bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(HttpServerWarningsTraceFlag)) || (this.Verbose || ClassTrace.IsTraceEnabled(typeof(HttpServerVerboseTraceFlag)));

        protected void TraceDebug(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                // The header pads the context's ToString to 30 characters so messages from
                // different contexts line up in the log.
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        private void TraceIO(string message, params object[] data)
        {
            this.TraceDebug(this.ShowIO, message, data);
        }

        protected void Warning(string message, params object[] data)
        {
            // Context trace or warning trace turns the message on, but DisableTrace suppresses it
            // either way.
            this.Warning((this.ShowContext || this.ShowWarnings) && !this.DisableTrace, message, data);
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
        }

        protected HttpContextInformation GetContextInformation()
        {
            HttpContextInformation information = new HttpContextInformation();

            // The null-conditional chain yields null addresses when the socket or an endpoint is
            // missing, instead of throwing.
            information.LocalAddress = this.Client.Client?.LocalEndPoint?.ToString();
            information.RemoteAddress = this.Client.Client?.RemoteEndPoint?.ToString();
            information.HttpMethod = this.Q.HttpMethod;
            information.VirtualPath = this.Q.Path;

            return information;
        }

        internal int GetNextRequestID()
        {
            // Thread-safe increment, so concurrent callers never get the same request number.
            return Interlocked.Increment(ref _requestsequence);
        }

        //= Implementation of IHttpContextToResponse

        void IHttpContextToResponse.InitiateSending()
        {
            // Called by the response side through IHttpContextToResponse; it only queues a
            // SendStartEvent and returns, so the actual sending is handled when the queued event
            // is processed.
            this.QueueEvent(new SendStartEvent());
        }

        //= State Transition

        protected abstract class IoState
        {
            /// <summary>
            /// States carry no data; the class name is the whole description used in traces.
            /// </summary>
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected class Initial : IoState { }
        protected class Starting : IoState { }

        protected class SecurityEstablished : IoState { }

        /// <summary>
        /// Capabilities of each state are given by the marker interfaces it implements:
        /// IShouldReceive, ICanExecute, ICanSend, IShutdown.
        /// </summary>
        protected class ReadHeader : IoState, IShouldReceive { }
        protected class ReadContent : IoState, IShouldReceive, ICanExecute { }
        protected class KeepAlive : IoState, IShouldReceive { }

        /// <summary>
        /// Executing is the only state here that implements all three of ICanExecute,
        /// IShouldReceive and ICanSend, since a request may be executing while data is still read
        /// and the response is already being sent.
        /// </summary>
        protected class Executing : IoState, ICanExecute, IShouldReceive, ICanSend { }

        protected class WriteHeader : IoState, ICanSend { }
        protected class WriteContent : IoState, ICanSend { }

        protected class Completed : IoState { }
        /// <summary>
        /// RawMode receives and sends but cannot execute; it matches a connection whose protocol
        /// has been switched away from HTTP request handling.
        /// </summary>
        protected class RawMode : IoState, IShouldReceive, ICanSend { }

        /// <summary>
        /// Both closing states are marked IShutdown.
        /// </summary>
        protected class Closing : IoState, IShutdown { }
        protected class Final : IoState, IShutdown { }

        //= Internal Events

        protected abstract class HttpContextEventBase
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected class StartEvent : HttpContextEventBase { }
        protected class SecurityStartEvent : HttpContextEventBase { }

        protected class RequestCompleteEvent : HttpContextEventBase { }

        protected class TimeoutEvent : HttpContextEventBase { }

        protected class ReceiveStartEvent : HttpContextEventBase { }
        protected class ReceiveProcessEvent : HttpContextEventBase { }
        protected class ExecuteRunEvent : HttpContextEventBase { }
        protected class ExecuteContinueEvent : HttpContextEventBase { }

        protected class ExecuteCompletedEvent : HttpContextEventBase { }
        protected class TransactionCompletedEvent : HttpContextEventBase { }

        protected class EndTransactionEvent : HttpContextEventBase { }

        protected class ResponseDeliveredEvent : HttpContextEventBase { }

        protected class SetCloseAfterEvent : HttpContextEventBase { }

        protected class CloseEvent : HttpContextEventBase
        {
            /// <summary>
            /// Arbitrary object describing why the connection closes; it only shows up in ToString.
            /// </summary>
            public readonly object Reason;
            public CloseEvent(object reason)
            {
                this.Reason = reason;
            }

            public override string ToString()
            {
                // A null reason prints as "CloseEvent()"; otherwise for example
                // "CloseEvent(Timeout)".
                return base.ToString() + "(" + this.Reason?.ToString() + ")";
            }
        }

        protected class CleanupCompletedEvent : HttpContextEventBase { }

        //= Error event

        protected class ErrorEvent : HttpContextEventBase
        {
            public readonly Exception Error;

            public ErrorEvent(Exception ex)
            {
                this.Error = ex;
            }

            public override string ToString()
            {
                // Only the exception's type name is shown, for example "ErrorEvent(IOException)",
                // keeping the message text out of state traces.
                return base.ToString() + "(" + this.Error.GetType().Name + ")";
            }
        }

        protected class ExecuteErrorEvent : ErrorEvent
        {
            public ExecuteErrorEvent(Exception ex) : base(ex)
            {
            }
        }

        protected class TerminalErrorEvent : ErrorEvent
        {
            public TerminalErrorEvent(Exception ex) : base(ex)
            {
            }
        }

        /// <summary>
        /// I/O events derive from WaitableEventTask&lt;int&gt; rather than HttpContextEventBase,
        /// and carry the byte segment the operation works on.
        /// </summary>
        protected abstract class IoEvent : WaitableEventTask<int>
        {
            public ArraySegment<byte> Buffer;

            protected IoEvent(ArraySegment<byte> buffer)
            {
                this.Buffer = buffer;
            }
            
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected class SendStartEvent : HttpContextEventBase
        {
        }

        protected class SendBeginEvent : IoEvent
        {
            public SendBeginEvent(ArraySegment<byte> buffer) : base(buffer)
            {
            }
        }

        protected class ReceiveCompleteEvent : HttpContextEventBase
        {
            public readonly IAsyncResult AR;

            public ReceiveCompleteEvent(IAsyncResult ar)
            {
                this.AR = ar;
            }
        }

        /// <summary>
        /// Carries the raw socket service that takes over the connection and the parameter handed
        /// to it.
        /// </summary>
        protected class ProtocolUpgradeEvent : WaitableEventTask<int>
        {
            public object Parameter { get; }
            public IRawSocketService Service { get; }

            public ProtocolUpgradeEvent(IRawSocketService ws, object rsparam)
            {
                this.Service = ws;
                this.Parameter = rsparam;
            }
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected class ProtocolSwitchEvent : HttpContextEventBase { }


        //= Context Processing

        protected abstract bool IsReadyToReceive();
        /// <summary>
        /// Generic so callers get back the same typed event they queued, which lets them hold on to
        /// it.
        /// </summary>
        protected abstract E QueueEvent<E>(E e);

        protected abstract void OnExecuteInitiate();
        protected abstract void OnExecuteAsyncStarted();
        protected abstract void OnExecuteAsyncWait();
        protected abstract void OnExecuteCompleted();
        protected abstract void OnExecuteError(Exception error);
        protected abstract bool OnTranslateError(ref Exception ex);
        protected abstract void OnExecuteContinue();
        protected abstract void OnSendComplete();
        protected abstract void OnTransactionCompleted();
        protected virtual void OnEnterCompleted()
        {
        }
        protected virtual void OnLeaveExecute()
        {
        }
        protected virtual void EnterKeepAlive()
        {
        }
        protected virtual void LeaveWriteContent()
        {
        }
        protected abstract void EnableIdleTimer(bool enable);
        protected abstract void StartRequest();
        protected abstract void StartResponse();
        protected abstract void Cleanup();

        //= Asynchronous Processing

        protected abstract void AcquireIOStream();
        protected abstract void SwitchToIOStream(Stream s);

        //= Private Methods

        protected PerformanceEvent CreatePerformanceEvent(params string[] keys)
        {
            PerformanceEvent _performance = null;
            if (!this.DisablePerformanceMonitoring)
            {
                // Each key gets the prefix, for example "Request" becomes
                // "Server.HTTP.Session.Request".
                keys = keys.Select(k => PerformanceEventPrefix + k).ToArray();

                _performance = new PerformanceEvent(keys);
                // The event is created counting a single occurrence.
                _performance.NumberOfEvents = 1;
            }
            return _performance;
        }

        protected PerformanceEvent ClearPerformanceEvent(PerformanceEvent perfevent)
        {
            // Returns null so callers can write x = ClearPerformanceEvent(x) and drop the
            // reference in one step; a null input is ignored.
            perfevent?.Dispose();
            return null;
        }

        protected void PerformanceEventAddKey(PerformanceEvent perfevent, string key)
        {
            perfevent?.AddEventKey(PerformanceEventPrefix + key);
        }
    }
}
