using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Stateful;
using Serialization.S4450;
using DRATAVEL;
using DRATAVEL.Data;

namespace DRATAVEL.Network
{
    /// <summary>
    /// A <see cref="INotificationListener"/> implementation that reads messages
    /// from a CUBE WebSocket.
    /// </summary>
    internal class CubeNotificationListener : StatefulObject, INotificationListener
    {
        private bool _isreceiving;

        /// <summary>
        /// Initialize a <see cref="CubeNotificationListener"/> object.
        /// </summary>
        /// <param name="socket"></param>
        public CubeNotificationListener(
            Communication.Client.WebSocket.ClientWebSocket socket)
        {
            Socket = socket ?? throw new ArgumentNullException(nameof(socket));
            Cancel = new System.Threading.CancellationTokenSource();

            AddHandler<StartEvent>(ProcessStart);
            AddHandler<ReceiveEvent>(ProcessReceive);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<ErrorEvent>(ProcessError);

            Trace(Verbose, $"M4558-09: ctor [{Socket}].");
        }

        #region Methods

        /// <summary>
        /// Return a representative string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return GetType().Name + "(" + Socket.ID + ")";
        }

        /// <summary>
        /// Start the object.
        /// </summary>
        public void Start()
        {
            //  initialize message exchange as if we were sent an initialize
            //  event.
            QueueEvent<StartEvent>(new StartEvent());
        }

        #endregion

        #region object lifetime

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">True if managed objects should be
        /// disposed.</param>
        protected override void Dispose(bool disposing)
        {
            Trace(Verbose, $"M4558-11: dispose [{Socket}].");

            base.Dispose(disposing);

            // Cancelling the token ends a pending ReceiveAsync; the resulting cancellation
            // surfaces as a WebSocketException with an OperationCanceledException inside, which
            // ReceiveMessage turns into a null result.
            Cancel.Cancel();
            Socket.Dispose();
        }

        /// <summary>
        /// Called when the object has entered a new state.
        /// </summary>
        /// <param name="snew">The new state.</param>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // Closed is raised only on entry to Final, which ProcessClose and ProcessError both
            // guard, so listeners see it at most once per transition into Final.
            if (snew is Final)
            {
                //  notify interested parties that the socket has closed.
                EventHandler evClosed = Closed;
                if (evClosed != null)
                {
                    try
                    {
                        // Handler exceptions are logged and swallowed so a faulty subscriber
                        // cannot break the state transition.
                        evClosed(this, null);
                    }
                    catch (Exception e)
                    {
                        Warning(true, "W4923-11: CUBE notification listener unexpected:", e);
                    }
                }
            }
        }

        #endregion

        #region States

        private class Connecting : StateBase
        {
            public Connecting()
            {
            }
        }

        private class Running : StateBase
        {
            public Running()
            {
            }
        }

        #endregion

        #region Events

        private class StartEvent : EventBase
        {
            public StartEvent()
            {
            }
        }

        private class ErrorEvent : EventBase
        {
            /// <summary>
            /// Return the error that triggeres the event.
            /// </summary>
            public Exception Error
            {
                get;
            }

            /// <summary>
            /// Initialize an <see cref="ErrorEvent"/> object.
            /// </summary>
            /// <param name="error">The exception that triggered the
            /// event.</param>
            public ErrorEvent(Exception error)
            {
                Error = error.PruneToSignificant();
            }
        }

        private class ReceiveEvent : EventBase
        {
            /// <summary>
            /// Return the message received from the server.
            /// </summary>
            public object Response
            {
                get;
            }

            /// <summary>
            /// Initialize an <see cref="ReceiveEvent"/> object.
            /// </summary>
            /// <param name="response">The message received from the server.</param>
            public ReceiveEvent(object response)
            {
                Response = response;
            }
        }

        private class CloseEvent : EventBase
        {
            public CloseEvent()
            {
            }
        }

        #endregion

        #region INotificationListener Members

        private void ProcessStart(StartEvent e)
        {
            if (State is Initial)
            {
                SetState(new Running());
            }

            if (State is Running && !_isreceiving)
            {
                _isreceiving = true;
                // Only one receive is in flight at a time; the flag is cleared in the
                // continuation, so a StartEvent queued while a receive is pending does nothing and
                // the next StartEvent after the result is handled starts a new read.
                ReceiveMessage()
                    .ContinueWith(t =>
                    {
                        // Cleared before queuing the follow-up event, so the handler for that
                        // event can start the next receive.
                        _isreceiving = false;

                        // A faulted task yields an AggregateException here; reading Result on it
                        // would throw, so the fault is checked first.
                        Exception ex = t.Exception;
                        if (ex != null)
                        {
                            QueueEvent<ErrorEvent>(new ErrorEvent(ex));
                        }
                        else if (t.Result != null)
                        {
                            QueueEvent<ReceiveEvent>(new ReceiveEvent(t.Result));
                        }
                        else
                        {
                            // A null result means the server sent a close frame or the read was
                            // cancelled; either way the listener shuts down.
                            Warning(true, "W4555-05: empty message, close!");
                            QueueEvent<CloseEvent>(new CloseEvent());
                        }
                    }
                    );
            }
        }

        private void ProcessReceive(ReceiveEvent e)
        {
            Trace(false, $"M4922-03: receive [{e.Response}] ...",
                e.ToDebugString());

            switch (e.Response)
            {
                case NotificationControl control:
                    break;
                case NotificationIndication indication:
                    ReceiveIndication(indication);
                    break;
                default:
                    // Unknown message types are logged but do not stop the loop.
                    Warning(true, $"M4552-10: response [{e.Response}] was not used:", e.Response.ToDebugString());
                    break;
            }

            //  restart message exchange; hopefully, we are already
            //  waiting for the next message.
            QueueEvent<StartEvent>(new StartEvent());
        }

        private void ProcessClose(CloseEvent e)
        {
            // transition to the final state; this should close the object and 
            // dispose resources.
            if (!(State is Final))
            {
                // Guarded so a close arriving after an error, or a second close, does not re-enter
                // Final and raise Closed twice.
                SetState(new Final());
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            //  filter errors from spurious messages: e.g., if we are in the
            //  process of closing the socket, then we may end up getting
            //  exceptions while a receive operation concludes when the token
            //  gets canceled. if there aren't any messages expected from the
            //  responder, then these messages are useless anyway.
            //
            if (ShouldWarnOnError(e.Error))
            {
                Warning(true, $"M4552-13: CUBE client notification error [{e.Error.GetType().Name}] in state [{State}]:",
                    e.Error);
            }

            if (!(State is Final))
            {
                SetState(new Final());
            }
        }
        #endregion

        //  receive a single message from the socket.
        private async Task<object> ReceiveMessage()
        {
            object result = null;

            bool wasclosed = false;
            // A message larger than 4096 bytes arrives in several frames; each frame is appended
            // to content until EndOfMessage.
            byte[] buffer = new byte[4096];
            using (MemoryStream content = new MemoryStream())
            {
                try
                {
                    //  if we encounter an error below when using the socket, our
                    //  session will close.
                    Communication.Client.WebSocket.WebSocketReceiveResult wrrt;
                    do
                    {
                        wrrt = await Socket.ReceiveAsync(
                            new ArraySegment<byte>(buffer), Cancel.Token);

                        switch (wrrt.MessageType)
                        {
                            case Communication.Client.WebSocket.WebSocketMessageType.Binary:
                            case Communication.Client.WebSocket.WebSocketMessageType.Text:
                                content.Write(buffer, 0, wrrt.Count);
                                break;
                            case Communication.Client.WebSocket.WebSocketMessageType.Close:
                                wasclosed = true;
                                break;
                        }
                    }
                    while (!wrrt.EndOfMessage && !wasclosed);

                    if (!wasclosed)
                    {
                        // The stream was just written, so it must be rewound before deserializing.
                        content.Position = 0;
                        result = Serializer.DeserializeFromStream<object>(content);
                    }
                }
                catch (Communication.Client.WebSocket.WebSocketException wx)
                when (wx.InnerException is OperationCanceledException)
                {
                    Warning(Verbose, "W4553-01: notification read operation cancelled:", wx);
                    // Cancellation is reported as a null result, which the caller treats like a
                    // close rather than an error.
                    result = null;
                }
                catch (Communication.Client.WebSocket.WebSocketException wx)
                {
                    // Other socket errors fault the task and become an ErrorEvent.
                    throw wx.PreserveStackTrace();
                }
            }

            return result;
        }

        #region socket events
        /// <summary>
        /// An event that fires when an F4444-556-01
        /// <!--F4444-556-01-SPEC CUBE_CLIENT_NOTIFICATION_INDICATION-->
        /// notification has been received.
        /// </summary>
        public event CubeNotificationEventHandler AnchorAttachment;

        /// <summary>
        /// An event that fires when the CUBE Client has closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Fires the AnchorAttachment event.
        /// </summary>
        private void ReceiveIndication(NotificationIndication indication)
        {
            AnchorAttachment?.Invoke(
                this, new CubeNotificationEventArgs(indication));
        }

        private bool ShouldWarnOnError(Exception error)
        {
            switch (error)
            {
                // Disposal during shutdown makes pending reads fail this way; these are expected
                // and not logged.
                case ObjectDisposedException oe:
                    return false;
                case Communication.Client.WebSocket.WebSocketException we:
                    // A graceful socket close is logged only when tracing is enabled.
                    return (!we.WasGraceful || Verbose);
                default:
                    return true;
            }
        }
        #endregion

        #region Properties

        private Communication.Client.WebSocket.ClientWebSocket Socket
        {
            get;
        }

        private CancellationTokenSource Cancel
        {
            get;
        }

        private DRATAVEL.Serialization.ICUBEBinarySerializer Serializer {
            // Fetched from the factory on each access rather than cached.
            get => DRATAVEL.DRATAVELFactory.GetSerializer();
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeNotificationListener));

        /// <summary>
        /// Override base method to trace FSM events.
        /// </summary>
        protected override bool ShowEvents => Verbose;
        #endregion

    }
}
