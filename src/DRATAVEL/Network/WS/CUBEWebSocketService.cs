/*
 * Serves one binary WebSocket connection as an event-driven state machine. Socket callbacks,
 * receive completions, dispatch results and send completions are all queued as events and handled
 * by the handlers registered in the constructor. Each received frame is deserialized into a
 * request, requests are dispatched one at a time on a pool task, and responses and forwarded
 * notifications are serialized and written one at a time. Receiving is re-armed from the response
 * flush path once the response queue is empty. An error moves the service to Final, closing the
 * socket first when Running, and entering Final raises Closed and disposes the protocol.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.WebSockets;

using Common;
using Common.Stateful;

using Serialization.S4450;

using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;

namespace DRATAVEL.Network.WS
{
    /* --------------------------------------------------------------------- */

    internal class CUBEWebSocketService
        : StatefulObject
        , IRawSocketService
        , INotificationReceiver
    {
        /// <summary>
        /// Holds requests that wait because a dispatch is already running; FlushRequestQueue takes
        /// them one at a time.
        /// </summary>
        private readonly WaitableEventQueue<RequestEvent> _requestqueue;
        /// <summary>
        /// Holds responses and notifications waiting for the socket; FlushResponseQueue writes them
        /// in queue order, one at a time.
        /// </summary>
        private readonly WaitableEventQueue<ResponseEvent> _responsequeue;
        /// <summary>
        /// Created on first use, so the serializer is only obtained when the first frame is read or
        /// written.
        /// </summary>
        private readonly Lazy<ICUBEBinarySerializer> _serializer;
        /// <summary>
        /// Subscribers of IRawSocketService.Closed, invoked when the service enters Final.
        /// </summary>
        private EventHandler _closetrigger;
        /// <summary>
        /// True while a WaitForFrame is outstanding, so repeated ReceiveBeginEvents start at most
        /// one wait.
        /// </summary>
        private bool _isreceiving;
        /// <summary>
        /// Instance string from the last NotificationControl request; it stays null until one
        /// arrives.
        /// </summary>
        private string _instance;
        /// <summary>
        /// True from the start of a dispatch until its non-notification response is handled. This
        /// serializes dispatches, so responses go out in request order.
        /// </summary>
        private bool _isworking;
        /// <summary>
        /// True while a response is being copied to the socket; FlushEvent clears it.
        /// </summary>
        private bool _issending;

        /* ----------------------------------------------------------------- */

        public CUBEWebSocketService(IFunctionCallContext fcc)
        {
            FCC = fcc ?? throw new ArgumentNullException(nameof(fcc));
            _requestqueue = new WaitableEventQueue<RequestEvent>();
            _responsequeue = new WaitableEventQueue<ResponseEvent>();
            _serializer = new Lazy<ICUBEBinarySerializer>(() => DRATAVELFactory.GetSerializer());

            // Socket and task callbacks only queue events, and these handlers react to them.
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ReceiveBeginEvent>(ProcessReceiveBegin);
            AddHandler<ReceiveCompleteEvent>(ProcessReceiveComplete);
            AddHandler<RequestEvent>(ProcessRequest);
            AddHandler<ResponseEvent>(ProcessResponse);
            AddHandler<FlushEvent>(ProcessSendFlush);
            AddHandler<ErrorEvent>(ProcessError);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<StopEvent>(ProcessStop);
        }

        /* ----------------------------------------------------------------- */

        public override string ToString() => $"{this.GetType().Name}({Protocol?.ID})";

        /* ----------------------------------------------------------------- */

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DRATAVELWebSocketEventsTraceFlag));

        /* ----------------------------------------------------------------- */

        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DRATAVELWebSocketIOTraceFlag));

        /* ----------------------------------------------------------------- */

        protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(DRATAVELWebSocketWarningsTraceFlag));

        /* ----------------------------------------------------------------- */

        event EventHandler IRawSocketService.Closed
        {
            add { _closetrigger += value; }
            remove { _closetrigger -= value; }
        }

        /* ----------------------------------------------------------------- */
        // ReSharper disable once UnusedParameter.Local
        void IRawSocketService.Start(IRawSocketContext context, object rsparam)
        {
            // The start parameter is not used. The context travels in the event so the socket is
            // set up inside ProcessStart.
            QueueEvent(new StartEvent(context));
        }

        /* ----------------------------------------------------------------- */
        void IRawSocketService.Stop(IRawSocketContext context)
        {
            QueueEvent(new StopEvent());
        }

        /* ----------------------------------------------------------------- */
        string INotificationReceiver.Instance => _instance;

        /* ----------------------------------------------------------------- */
        string INotificationReceiver.UserName => FCC.Ticket?.UserName ?? "anonymous";

        /* ----------------------------------------------------------------- */
        void INotificationReceiver.ForwardNotification(byte[] anchorkey)
        {
            // It is queued as a notification, so handling it leaves _isworking unchanged and an
            // in-flight request still holds back the next dispatch.
            var response = new NotificationIndication { AnchorKey = anchorkey };
            QueueEvent(new ResponseEvent(response, true));
        }

        /* ----------------------------------------------------------------- */
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // Entering Running arms the first receive, and entering Final runs the close-out.
            if (snew is Running)
            {
                QueueEvent(new ReceiveBeginEvent());
            }
            else if (snew is Final)
            {
                OnEnterFinal();
            }
        }

        /* ----------------------------------------------------------------- */
        private void OnEnterFinal()
        {
            // Closed subscribers are notified before the protocol is disposed. Protocol is null
            // when the service stops before any Start.
            _closetrigger?.Invoke(this, null);
            Protocol?.Dispose();
        }

        /* ----------------------------------------------------------------- */
        protected IFunctionCallContext FCC { get; }

        /* ----------------------------------------------------------------- */
        private WebSocketProtocol Protocol { get; set; }

        /* ----------------------------------------------------------------- */
        private ICUBEBinarySerializer Serializer => _serializer.Value;

        /* ----------------------------------------------------------------- */
        private void ProcessStart(StartEvent e)
        {
            // Only a Start that arrives while Initial sets up the protocol; later Starts are
            // ignored.
            if (State is Initial)
            {
                Protocol = new WebSocketProtocol(e.Context);
                Protocol.IsBinary = true;
                // A close from the socket side comes back as a CloseEvent instead of being handled
                // on the socket's callback.
                Protocol.Closed += OnWebSocketClosed;
                SetState(new Running());
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessReceiveBegin(ReceiveBeginEvent e)
        {
            if (!_isreceiving)
            {
                _isreceiving = true;
                // The wait's outcome, including a fault, returns as a ReceiveCompleteEvent;
                // t.Exception is null on success.
                Protocol.WaitForFrame().ContinueWith(t => QueueEvent(new ReceiveCompleteEvent(t.Exception)));
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessReceiveComplete(ReceiveCompleteEvent e)
        {
            Exception error = null;
            // Cleared first so a later ReceiveBeginEvent can start a new wait, whether or not this
            // frame succeeds.
            _isreceiving = false;

            try
            {
                if (e.Error != null)
                {
                    error = e.Error.PruneToSignificant();
                }
                else
                {
                    // The frame body is read from the protocol stream as an untyped object, and
                    // WorkDispatch later picks its handling by runtime type.
                    var request = Serializer.DeserializeFromStream<object>(Protocol);
                    Trace(ShowIO, $"M4551-11: ----> [{request}] ...", ObjectDebugFormatter.ToDebugString(request));
                    // Receiving is not re-armed here; it restarts from FlushResponseQueue once the
                    // response queue is empty.
                    QueueEvent(new RequestEvent(request));
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // A failed wait or a failed deserialize becomes an ErrorEvent, which ends the
            // connection.
            if (error != null)
            {
                Warning(ShowWarnings, $"W4551-06: CUBE web socket service receive failed:", error);
                QueueEvent(new ErrorEvent(error));
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessRequest(RequestEvent e)
        {
            // The request is queued even when idle, and FlushRequestQueue decides whether it
            // starts now.
            _requestqueue.Enqueue(e);
            FlushRequestQueue();
        }

        /* ----------------------------------------------------------------- */
        private void ProcessResponse(ResponseEvent e)
        {
            try
            {
                // Only a real response ends the current dispatch, so a notification cannot let the
                // next request start early.
                if (!e.IsNotification) _isworking = false;
                _responsequeue.Enqueue(e);
                // Responses are flushed before the next request is started, and an exception from
                // either becomes an ErrorEvent.
                FlushResponseQueue();
                FlushRequestQueue();
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessSendFlush(FlushEvent e)
        {
            // The previous send has completed, so the next queued response, if any, can go out.
            _issending = false;
            FlushResponseQueue();
        }

        /* ----------------------------------------------------------------- */
        private void ProcessClose(CloseEvent e)
        {
            // A second close, or a close after an error, finds the service already Final and does
            // nothing.
            if (!(State is Final))
            {
                SetState(new Final());
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessError(ErrorEvent e)
        {
            Warning(ShowWarnings, $"W4551-16: CUBE web-socket [{State}] error: {e.Error.Message}", e.Error);

            // Errors after Final are only logged, so a late send or receive failure does not
            // repeat the close-out.
            if (State is Final)
            {
                // NOP //
            }
            else if (State is Running)
            {
                // Close code 1002 is the WebSocket protocol-error status, and the error message is
                // sent as the close reason.
                Protocol.Close(1002, e.Error.Message);
                SetState(new Final());
            }
            else
            {
                // From Initial there is no protocol to close, so the service goes straight to
                // Final.
                SetState(new Final());
            }
        }

        /* ----------------------------------------------------------------- */
        private void ProcessStop(StopEvent e)
        {
            // A stop while Final is ignored, so OnEnterFinal is not entered again from here.
            if (State is Initial || State is Running)
            {
                SetState(new Final());
            }
        }

        /* ----------------------------------------------------------------- */
        private void WorkDispatch(object request)
        {
            // This runs on a pool task started by FlushRequestQueue and hands its result back by
            // queuing a ResponseEvent.
            object response;

            try
            {
                // [NOTE] S2115
                //
                // イベント通知登録 は WebServerService 側の
                // コネクション管理に依存しており、IFunctionCallContext 側から処理
                // できないため個別に対応する必要があります。
                //
                switch (request)
                {
                    case NotificationControl ncr:
                        response = WorkNotificationControl(ncr); break;
                    default:
                        response = CUBERequestDispatcher.Dispatch(FCC, request); break;
                }
            }
            catch (Exception error)
            {
                Warning(ShowWarnings, $"W5143-06: CUBE web-socket dispatch [{request}] error:", error);
                // A dispatch failure still yields a response, an ErrorIndication. _isworking is
                // therefore cleared and the next request can run.
                response = new ErrorIndication { ErrorMessage = error.ToSummaryString() };
            }

            QueueEvent(new ResponseEvent(response));
        }

        /* ----------------------------------------------------------------- */
        private NotificationControl WorkNotificationControl(NotificationControl request)
        {
            // Stored so INotificationReceiver.Instance reports it, and the reply echoes the same
            // instance back.
            _instance = request.Instance;
            var response = new NotificationControl
            {
                Instance = _instance
            };

            // With Enable false nothing is registered, and only the echo is sent.
            if (request.Enable)
            {
                FCC.Notifications.RegisterReceiver(this);
            }

            return response;
        }

        /* ----------------------------------------------------------------- */
        private void OnWebSocketClosed(object sender, EventArgs e)
        {
            QueueEvent(new CloseEvent());
        }

        /* ----------------------------------------------------------------- */
        private void FlushRequestQueue()
        {
            // At most one dispatch runs at a time. For example, three requests queued while one is
            // working start one by one as each response arrives.
            if (!_isworking && 0 < _requestqueue.Count)
            {
                _isworking = true;
                var e = _requestqueue.Dequeue();
                // Dispatch runs off the event handlers, so events keep being handled while a call
                // is in progress.
                Task.Factory.StartNew(() => WorkDispatch(e.Request));
            }
        }

        /* ----------------------------------------------------------------- */
        private void FlushResponseQueue()
        {
            if (!_issending)
            {
                if (0 < _responsequeue.Count)
                {
                    // Set before the async copy, so a second flush cannot interleave two responses
                    // on the socket.
                    _issending = true;
                    var e = _responsequeue.Dequeue();
                    var response = e.Response;

                    Trace(ShowIO,
                          $"M4551-11: <---- [{response}] ...",
                          ObjectDebugFormatter.ToDebugString(response)
                    );

                    // The whole response is serialized into memory first, then copied to the
                    // socket as one stream.
                    var buffer = new MemoryStream();
                    Serializer.SerializeToStream(buffer, response);
                    buffer.Position = 0;
                    buffer.CopyToAsync(Protocol).ContinueWith(t => {
                        // The flag is cleared on the event thread by the FlushEvent that follows,
                        // which sends the next queued response.
                        Protocol.Flush();
                        buffer.Dispose();
                        // t.Exception is set when the copy faulted; the connection is then ended
                        // instead of sending more.
                        if (t.Exception != null) QueueEvent(new ErrorEvent(t.Exception));
                        else QueueEvent(new FlushEvent());
                    });
                }
            }

            // [NOTE] R4551-15
            //
            // レスポンスキューが空になったら受信ループを開始する
            //
            if (_responsequeue.Count == 0)
            {
                // This check follows the dequeue above, so the last pending response re-arms
                // receiving while it is still being written; _isreceiving makes repeated
                // ReceiveBeginEvents harmless.
                QueueEvent(new ReceiveBeginEvent());
            }
        }

        /* ----------------------------------------------------------------- */
        private class Running : StateBase
        {
            public Running() { }
        }

        /* ----------------------------------------------------------------- */
        private class StartEvent: EventBase
        {
            public IRawSocketContext Context { get; }
            public StartEvent(IRawSocketContext context) { Context = context; }
        }

        /* ----------------------------------------------------------------- */
        private class StopEvent : EventBase
        {
            public StopEvent() { }
        }

        /* ----------------------------------------------------------------- */
        private class ReceiveBeginEvent : EventBase
        {
            public ReceiveBeginEvent() { }
        }

        /* ----------------------------------------------------------------- */
        private class ReceiveCompleteEvent : EventBase
        {
            /// <summary>
            /// Hides the base's Error member with a field holding the receive wait's exception,
            /// which is null when a frame arrived.
            /// </summary>
            public new Exception Error;
            public ReceiveCompleteEvent(Exception exception) { Error = exception; }
        }

        /* ----------------------------------------------------------------- */
        private class RequestEvent : WaitableEventBase
        {
            public object Request;
            public RequestEvent(object request) { Request = request; }
        }

        /* ----------------------------------------------------------------- */
        private class ResponseEvent : WaitableEventBase
        {
            public object Response { get; }
            public bool IsNotification { get; }
            /// <summary>
            /// isnotification defaults to false, so only ForwardNotification marks a response as a
            /// notification.
            /// </summary>
            public ResponseEvent(object result, bool isnotification = false) { Response = result; IsNotification = isnotification; }
        }

        /* ----------------------------------------------------------------- */
        private class FlushEvent : EventBase
        {
            public FlushEvent() { }
        }

        /* ----------------------------------------------------------------- */
        private class CloseEvent : EventBase
        {
            public CloseEvent() { }
        }

        /* ----------------------------------------------------------------- */
        private class ErrorEvent : EventBase
        {
            public Exception Error { get; }
            /// <summary>
            /// The error is pruned when the event is made, so ProcessError logs the pruned error
            /// and sends its message.
            /// </summary>
            public ErrorEvent(Exception error) { Error = error.PruneToSignificant(); }
        }
    }

    /* --------------------------------------------------------------------- */
}
