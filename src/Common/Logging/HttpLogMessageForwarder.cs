/*
 * Forwards log messages in batches to an HTTP endpoint through a state machine whose handlers run
 * from the base class event queue. Submit appends to a locked queue; the machine checks the
 * endpoint by requesting "setup", waits 500 ms in Delay, then in Sending posts up to 64
 * binary-serialized messages at a time to "submit", removing them only after a response. Failures
 * lead to Failed, which retries the connection after 5 seconds with unsent messages kept. Timer
 * expiry, HTTP completions and process exit re-enter the machine as queued events, and Dispose
 * flushes the queue before releasing its waiters.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;

using Common;
using Common.Stateful;

namespace Common.Logging {
    public partial class HttpLogMessageForwarder : StatefulObject, ILogFollower {
        /// <summary>
        /// Pending messages, oldest first; Submit, the sender and the result handler each lock it,
        /// and only ProcessSubmitResult removes entries, so the head still holds the batch last
        /// sent.
        /// </summary>
        private readonly List<ILogMessage>              _submitqueue;
        /// <summary>
        /// One-shot timer whose callback only queues a TimerEvent, so expiry is handled in order
        /// with all other events.
        /// </summary>
        private readonly System.Threading.Timer         _timer;
        /// <summary>
        /// DisposeEvents waiting for the queue to drain; Cleanup completes them all with no error.
        /// </summary>
        private readonly WaitableEventQueue<DisposeEvent>   _disposewaiters;
        /// <summary>
        /// True while the timer is armed, so re-entering Delay does not restart the 500 ms wait;
        /// ProcessTimer clears it.
        /// </summary>
        private bool                                    _timerenabled;
        /// <summary>
        /// Once set, Submit drops new messages and the machine heads for Disposing instead of
        /// Connected or Failed.
        /// </summary>
        private bool                                    _wasdisposed;

        public string Location { get; private set; }

        protected LogMessageBinarySerializer Serializer { get; }

        public HttpLogMessageForwarder() {
            Serializer = new LogMessageBinarySerializer();
            _submitqueue = new List<ILogMessage>();
            _timer = new System.Threading.Timer(e => QueueEvent(new TimerEvent()));
            _disposewaiters = new WaitableEventQueue<DisposeEvent>();

            AddHandler<ConnectEvent>(ProcessConnect);
            AddHandler<SubmitScheduleEvent>(ProcessSubmitSchedule);
            AddHandler<SubmitResultEvent>(ProcessSubmitResult);
            AddHandler<SubmitTriggerEvent>(ProcessSubmitTrigger);
            AddHandler<DisconnectEvent>(ProcessDisconnect);
            AddHandler<DiscoverResultEvent>(ProcessDiscoverResult);
            AddHandler<DiscoverSetupEvent>(ProcessDiscoverSetup);
            AddHandler<TimerEvent>(ProcessTimer);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<ProcessExitEvent>(ProcessExit);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<CleanupCompletedEvent>(ProcessCleanupCompleted);
            // Process exit is routed through the event queue, where ProcessExit cuts a pending
            // Delay short.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => QueueEvent(new ProcessExitEvent());
        }

        /// <summary>
        /// With a URL set here the first Submit starts connecting; with the default constructor
        /// messages stay queued in Initial until Connect supplies one.
        /// </summary>
        public HttpLogMessageForwarder(string url)
            :this() {

            Location = url;
        }


        #region Debugging

        protected override bool ShowEvents {
            get => true;
        }

        protected override bool ShowState {
            get => false;
        }

        protected virtual bool ShowIO {
            get => false;
        }


        /// <summary>
        /// Calls take effect only where the VERBOSE symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("VERBOSE")]
        protected void TraceIO(string message, params object[] data) {
            Trace(ShowIO, message, data);
        }

        #endregion



        #region Protected

        protected override void SubmitLog(ILogMessageTemplate log) {
            // not supported
        }

        /// <summary>
        /// Blocks on the queued DisposeEvent, which ProcessDispose completes at once from Initial,
        /// Failed or Final and otherwise Cleanup completes once the queue is flushed; while an
        /// event is being processed it only warns.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(!IsProcessing) {
                QueueEvent(new DisposeEvent()).Wait();
            }
            else {
                Warning(true, "W4507-10: cannot dispose while processing.");
            }
        }

        /// <summary>
        /// Runs on entering Disposing; the move to Final is queued as a separate event rather than
        /// set during this state entry.
        /// </summary>
        private void Cleanup() {
            _timer.Dispose();

            _disposewaiters.Complete(null);

            QueueEvent(new CleanupCompletedEvent());
        }
        
        #endregion

        #region StateMachine

        /// <summary>
        /// Entry actions drive the machine: Connecting starts discovery, Delay arms the batching
        /// timer unless already armed, Sending starts a submit round, Failed arms the 5 s retry and
        /// Disposing runs Cleanup.
        /// </summary>
        protected override void OnEnterState(StateBase snew) {
            base.OnEnterState(snew);

            if(snew is Connecting) {
                QueueEvent(new DiscoverSetupEvent());
            }
            else if(snew is Delay) {
                if(!_timerenabled) {
                    EnableTimer(500);
                }
            }
            else if(snew is Sending) {
                QueueEvent(new SubmitTriggerEvent());
            }
            else if(snew is Failed) {
                EnableTimer(5000);
            }
            else if(snew is Disposing) {
                Cleanup();
            }
        }

        /// <summary>
        /// Accepted only in Initial; in any other state, or if the transition throws, the waitable
        /// event is completed here with the caught exception, if any.
        /// </summary>
        private void ProcessConnect(ConnectEvent e) {
            var complete = false;
            Exception error = null;

            try {
                if(State is Initial) {
                    Location = e.URI;
                    SetState(new Connecting(false));
                    complete = true;
                }
                else {
                    ReportUnhandledEvent(e);
                }
            }
            catch(Exception ex) {
                error = ex;
            }

            if(!complete) {
                e.Complete(error);
            }
        }

        /// <summary>
        /// The response to "setup" is closed unread; only reachability matters. The continuation
        /// runs on whatever thread finishes the task, so it just queues the outcome, and a
        /// WebException for an error status counts as a fault.
        /// </summary>
        private void ProcessDiscoverSetup(DiscoverSetupEvent e) {
            if(State is Connecting) {

                async Task connect() {
                    var request = CreateRequest("setup");
                    var response = (HttpWebResponse)await request.GetResponseAsync();
                    response.Close();
                }

                connect().ContinueWith(t => {
                    var error = t.Exception;

                    if(!(error is null)) {
                        QueueEvent(new ErrorEvent(error));
                    }
                    else {
                        QueueEvent(new DiscoverResultEvent());
                    }
                });
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// After a retry the recovery is logged. An empty queue goes to Connected, or to Disposing
        /// if Dispose arrived meanwhile; otherwise pending messages go out after the Delay wait.
        /// </summary>
        private void ProcessDiscoverResult(DiscoverResultEvent e) {
            if(State is Connecting c) {

                if(c.WasFailed) {
                    Log.Create(LogSeverity.Information)
                        .WithHeader($"M4496-02: HLF connection to {Location} recovered.")
                        .Submit();
                }

                if(_submitqueue.Count == 0) {
                    SetState(_wasdisposed ? (StateBase)new Disposing() : new Connected());
                }
                else {
                    SetState(new Delay());
                }
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Raised when the queue goes from empty to one message. Initial connects only when a URL
        /// is known; Connecting and Delay already lead to a send, so it is ignored there.
        /// </summary>
        private void ProcessSubmitSchedule(SubmitScheduleEvent e) {
            if(State is Initial) {
                if(!(Location is null)) {
                    SetState(new Connecting(false));
                }
            }
            else if(State is Connected) {
                SetState(new Delay());
            }
            else if(State is Connecting || State is Delay) {
                // nothing to do
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Ignored outside Sending. The batch is copied under the lock, so Submit can keep
        /// appending while the request runs.
        /// </summary>
        private void ProcessSubmitTrigger(SubmitTriggerEvent e) {
            if(State is Sending) {

                async Task<int> send() {
                    List<ILogMessage> messagestosubmit;

                    lock(_submitqueue) {
                        messagestosubmit = _submitqueue.Take(64).ToList();
                    }

                    var buffer = new MemoryStream();

                    Serializer.SerializeToStream(buffer, messagestosubmit);
                    buffer.Position = 0;

                    var request = CreateRequest("submit");
                    request.Method = "POST";
                    request.ContentType = "x-application/r4285-03";

                    using(var s = request.GetRequestStream()) {
                        buffer.CopyTo(s);
                    }

                    HttpWebResponse response;

                    try {
                        response = (HttpWebResponse)await request.GetResponseAsync();
                    }
                    catch(WebException ex) {
                        throw ex.PreserveStackTrace();
                    }

                    response.Close();

                    return messagestosubmit.Count;
                }

                // A fault leaves the whole batch queued for after reconnecting; success reports
                // how many messages to drop.
                send().ContinueWith(t => {
                    var error = t.Exception;

                    if(!(error is null)) {
                        QueueEvent(new ErrorEvent(error));
                    }
                    else {
                        QueueEvent(new SubmitResultEvent(t.Result));
                    }
                });
            }
        }

        /// <summary>
        /// Removes exactly the sent messages from the head: 150 queued go out as 64, 64 and 22,
        /// re-triggering while any remain; messages added during a send stay at the tail for a
        /// later round.
        /// </summary>
        private void ProcessSubmitResult(SubmitResultEvent e) {
            if(State is Sending s) {
                lock(_submitqueue) {
                    _submitqueue.RemoveRange(0, e.NumberOfMessages);

                    if(0 < _submitqueue.Count) {
                        QueueEvent(new SubmitTriggerEvent());
                    }
                    else if(!_wasdisposed) {
                        SetState(new Connected());
                    }
                    else {
                        SetState(new Disposing());
                    }
                }
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// The timer fires only once, so it is marked disarmed first. Failed expiry reconnects with
        /// WasFailed set, which silences a repeated error and makes a success log recovery.
        /// </summary>
        private void ProcessTimer(TimerEvent e) {

            _timerenabled = false;

            if(State is Delay d) {
                SetState(new Sending());
            }
            else if(State is Failed f) {
                SetState(new Connecting(true));
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Ignored while already Failed, so the failure of a whole outage is logged only once.
        /// </summary>
        private void ProcessError(ErrorEvent e) {
            if(!(State is Failed)) {
                var error = e.Error?.PruneToSignificant();

                // report error unless previous state was connecting in failed state
                var repeaterror = State is Connecting c && c.WasFailed;

                if(!repeaterror) {
                    Log.CreateError()
                        .WithHeader($"E4284-22: HLF error in state [{State?.ToString()}]: {error.Message}")
                        .WithExceptionData(error)
                        .Submit();
                }

                // A forwarder being disposed does not retry: it finishes, releasing the Dispose waiters.
                SetState(_wasdisposed ? new Disposing() : new Failed());
            }
        }

        /// <summary>
        /// Sends a waiting batch at once instead of waiting for the timer; other states are left as
        /// they are.
        /// </summary>
        private void ProcessExit(ProcessExitEvent e) {
            if(State is Delay d) {
                SetState(new Sending());
            }
        }

        /// <summary>
        /// From Initial or Failed the forwarder ends at once without sending. Otherwise the first
        /// DisposeEvent flushes a waiting Delay, each event is kept as a waiter until Cleanup, and
        /// Connected goes straight to Disposing; events not kept are completed here.
        /// </summary>
        private void ProcessDispose(DisposeEvent e) {

            var stored = false;

            if(State is Initial || State is Failed) {
                SetState(new Final());
            }
            else if(State is Final) {
                ReportUnhandledEvent(e);
            }
            else {

                if(!_wasdisposed) {
                    _wasdisposed = true;

                    if(State is Delay d) {
                        SetState(new Sending());
                    }
                }

                // wait for submission to complete
                stored = _disposewaiters.Enqueue(e);

                if(State is Connected) {
                    SetState(new Disposing());
                }
            }

            if(!stored) {
                e.Complete((Exception)null);
            }
        }

        private void ProcessCleanupCompleted(CleanupCompletedEvent e) {
            if(State is Disposing) {
                SetState(new Final());
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        #endregion

        #region States

        /// <summary>
        /// WasFailed marks a reconnect after Failed.
        /// </summary>
        private class Connecting : StateBase {
            public bool WasFailed {
                get;
            }

            public Connecting(bool wasfailed) {
                WasFailed = wasfailed;
            }
        }

        private class Connected : StateBase {
        }

        private class Delay : StateBase {
        }

        private class Sending : StateBase {
        }

        private class Failed : StateBase {
        }

        private class Disposing : StateBase {
        }
        #endregion

        #region Events

        private class ConnectEvent : WaitableEventBase {
            public string URI {
                get;
            }

            public ConnectEvent(string uri) {
                URI = uri;
            }
        }

        private class DiscoverSetupEvent : EventBase {
        }

        private class DiscoverResultEvent : EventBase {
            
        }

        private class TimerEvent : EventBase {
        }

        private class SubmitScheduleEvent : EventBase {
        }

        private class SubmitTriggerEvent : EventBase {
        }

        private class SubmitResultEvent : EventBase {
            public int NumberOfMessages {
                get;
            }

            public SubmitResultEvent(int count) {
                NumberOfMessages = count;
            }
        }

        private class DisconnectEvent : EventBase {
        }

        private class ProcessExitEvent : EventBase {
        }

        private class ErrorEvent : EventBase {
            public Exception Error { get; }

            public ErrorEvent(Exception error) {
                Error = error;
            }
        }

        private class DisposeEvent : WaitableEventBase {
        }

        private class CleanupCompletedEvent : EventBase {
        }
        #endregion


        #region Operations

        public void Connect(string url) => QueueEvent(new ConnectEvent(url));

        public void Disconnect() => QueueEvent(new DisconnectEvent());

        /// <summary>
        /// Only the append that makes the queue non-empty raises SubmitScheduleEvent; while
        /// messages are pending, the send loop or a reconnect already ends by draining the queue.
        /// </summary>
        public void Submit(ILogMessage log, LogMessageSubmitOptions options) {

            if(log is null) {
                throw new ArgumentNullException(nameof(log));
            }

            if(!_wasdisposed) {
                lock(_submitqueue) {
                    _submitqueue.Add(log);

                    if(1 == _submitqueue.Count) {
                        QueueEvent(new SubmitScheduleEvent());
                    }
                }
            }
        }

        /// <summary>
        /// An infinite period makes the timer fire a single time after timems milliseconds.
        /// </summary>
        private void EnableTimer(int timems) {

            _timerenabled = true;
            _timer.Change(timems, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Every request joins Location with the given path and checks the server certificate
        /// through CheckCert.
        /// </summary>
        private HttpWebRequest CreateRequest(string relativepath = null) {
            var url = UriConverter.Combine(Location, relativepath);
            var request = WebRequest.CreateHttp(url);

            request.ServerCertificateValidationCallback = CheckCert;
            request.PreAuthenticate = true;

            return request;
        }

        /// <summary>
        /// Accepts only when no policy errors were reported; otherwise traces the subject name when
        /// available and refuses, which fails the pending request.
        /// </summary>
        private bool CheckCert(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors) {

            if(sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) {
                return true;
            }

            if(certificate is System.Security.Cryptography.X509Certificates.X509Certificate2 c2) {
                Trace(true, $"M4295-02: LOG certificate {c2.SubjectName.Name} rejected ({sslPolicyErrors.ToString()}).");
            }
            else {
                Trace(true, $"M4285-22: LOG certificate rejected ({sslPolicyErrors.ToString()}).");
            }

            return false;
        }
        #endregion
    }
}
