/*
 * Serves the far end of a socket proxy: it publishes a named service on the network and, for each
 * relay session that reaches it, creates a StubContext that opens the requested connection. Start
 * moves it from Initial into Setup, whose entry sends the publication; the network status response
 * for that request completes setup, and while Ready the publication is refreshed on ticks. Stop
 * enters Stopping, which revokes the publication, and holds the StopEvent until Final is entered.
 * Incoming relay messages are queued as events and become contexts, keyed by sender and session,
 * during event processing.
 */
namespace BRIVOTEC.Components.SocketProxy
{
    #region using

    using Abstract;
    using Common;
    using Common.Stateful;
    using Diagnostics;
    using Events;
    using Exceptions;
    using Network;
    using Network.Exceptions;
    using Network.Logical;
    using Network.Logical.Data;
    using Network.Logical.Messages;
    using Network.Physical;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    public class SocketProxyStub:
        SocketProxyBase,
        INetworkNode
    {
        // ==================================================

        private readonly Dictionary<string, StubContext
            > _relaymap = new Dictionary<string, StubContext>();

        /// <summary>
        /// StopEvents waiting for shutdown; all of them are completed together when the Final state
        /// is entered.
        /// </summary>
        private readonly WaitableEventQueue<StopEvent
            > _stopwaiters = new WaitableEventQueue<StopEvent>();

        // ==================================================

        public override NetworkAddress Address { get; } =
            NetworkAddressManager.AllocateAddress(@"S");

        /// <summary>
        /// When false, setup completes at once without sending a service publication.
        /// </summary>
        public bool EnablePublication { get; set; } = true;

        /// <summary>
        /// Set on every publication or revocation send, and used by OnTick to schedule the
        /// 30-second refresh.
        /// </summary>
        public DateTime PublicationLastAttempt { get; private set; }

        /// <summary>
        /// Set only when a refresh sent in Ready gets a successful response; setup and revocation
        /// responses leave it unchanged.
        /// </summary>
        public DateTime PublicationLastSuccess { get; private set; }

        // ==================================================

        public IEnumerable<ISocketProxyContext> Contexts
        {
            get
            {
                lock (_relaymap)
                {
                    // Returns a copied list, so callers can enumerate it while new sessions are
                    // added.
                    return _relaymap.Values.ToList();
                }
            }
        }

        // ==================================================

        public SocketProxyStub(INetworkAdapter network,
            string servicename = @"socketproxy")
                : base(network, servicename)
        {
            // Registers the handlers that drive the lifecycle, then binds this node to the
            // adapter.
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<SetupBeginEvent>(ProcessSetupBegin);
            AddHandler<RelayMessageEvent>(ProcessRelayMessage);
            AddHandler<CleanupBeginEvent>(ProcessCleanupBegin);
            AddHandler<StopEvent>(ProcessStop);

            Adapter.Bind(this);
        }

        public override string ToString() => @"SocketProxyStub";

        // ==================================================
        // request handling

        public void Start()
        {
            QueueEvent(new StartEvent());
        }

        /// <summary>
        /// Accepts every relay message it is offered.
        /// </summary>
        public bool WantRelay(Message message)
        {
            return true;
        }

        // ==================================================

        protected override void OnEnterState(StateBase snew)
        {
            // Entering a state queues its follow-up work instead of running it inline: Setup
            // starts publication, Stopping starts revocation, and Final releases everyone waiting
            // in Stop.
            base.OnEnterState(snew);

            if (snew is Setup)
            {
                QueueEvent(new SetupBeginEvent());
            }
            else
            if (snew is Stopping)
            {
                QueueEvent(new CleanupBeginEvent());
            }
            else
            if (snew is Final)
            {
                _stopwaiters.Complete();
            }
        }

        // ==================================================

        #region event-processing

        private void ProcessStart(StartEvent e)
        {
            try
            {
                // A StartEvent in any state but Initial is ignored, so a second Start call does
                // not restart setup.
                if (State is Initial)
                {
                    SetState(new Setup());
                }
            }
            catch (Exception error)
            {
                QueueEvent(new ErrorEvent(error));
            }
        }

        private void ProcessSetupBegin(SetupBeginEvent e)
        {
            try
            {
                if (State is Setup)
                {
                    if (EnablePublication)
                    {
                        PublicationControl(false);
                    }
                    else
                    {
                        QueueEvent(new SetupCompleteEvent());
                    }
                }
                else
                {
                    ReportUnhandledEvent(e);
                }
            }
            catch (Exception error)
            {
                QueueEvent(new ErrorEvent(error));
            }
        }

        private void ProcessRelayMessage(RelayMessageEvent e)
        {
            // Creates the context for the relay's session; the result is not used here because the
            // context queues its own first step when constructed.
            GetEntry(e.Message);
        }

        private void ProcessSocketError(SocketErrorEvent e)
        {
            var error = e.Error;

            // A closed connection is an expected end of a session and is not logged as a warning;
            // every error is still passed to the context.
            if (!(error is ConnectionClosedException))
            {
                Warning($"W3976-10: STUB socket error [{error?.GetType()?.Name}]:\n{error.ToSummaryString()}");
            }

            var context = e.Context;

            context.SocketError(e);
        }

        private void ProcessCleanupBegin(CleanupBeginEvent e)
        {
            if (State is Stopping)
            {
                try
                {
                    // Revokes the publication; the response is handled in
                    // ReceiveNetworkStatusResponse while Stopping.
                    PublicationControl(true);
                }
                catch (Exception error)
                {
                    QueueEvent(new ErrorEvent(error));
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessStop(StopEvent e)
        {
            // wait decides whether the StopEvent completes now or later, through _stopwaiters,
            // once Final is entered.
            var wait = false;
            Exception error = null;

            try
            {
                // From Ready the state first changes to Stopping and then falls into the Stopping
                // branch below, so the same event is queued to wait.
                if (State is Ready)
                {
                    SetState(new Stopping());
                }

                if (State is Stopping)
                {
                    _stopwaiters.Enqueue(e);
                    wait = true;
                }
                else
                if (State is Failed)
                {
                    // A failed stub goes straight to Final; this event was never queued, so it
                    // completes below because wait stays false.
                    SetState(new Final());
                }
                else
                {
                    ReportUnhandledEvent(e);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Completes immediately in every case except waiting, carrying any exception caught
            // above.
            if (!wait)
            {
                e.Complete(error);
            }
        }


        #endregion

        protected override bool ReceiveRelay(RelayMessage relay)
        {
            // Relay handling is deferred to event processing, where GetEntry asserts it runs.
            QueueEvent(new RelayMessageEvent(relay));
            return true;
        }

        protected override void OnTick(TickEvent e)
        {
            base.OnTick(e);

            // Only a failure caused by PublicBindingsUnavailableException is retried, by
            // re-entering Setup on the first tick more than 5 seconds after Failed was entered;
            // any other failure stays in Failed.
            if (State is Failed @failed)
            {
                // retry publication.

                if (failed.Error is PublicBindingsUnavailableException)
                {
                    if (failed.TimeEntered.AddSeconds(5) < DateTime.UtcNow)
                    {
                        SetState(new Setup());
                    }
                }
            }
            else
            if (State is Ready)
            {
                // refresh publication.

                if (e.RoutingChanged || (PublicationLastAttempt.AddSeconds(30) < DateTime.UtcNow))
                {
                    try
                    {
                        PublicationControl();
                    }
                    catch (Exception error)
                    {
                        Warning(ShowWarnings, $"W4052-03: service publication refresh unsuccessful: {error.Message}", error);
                    }
                }
            }
        }

        #region service-publication

        private void PublicationControl(bool revoke = false)
        {
            // Recorded before sending, so a send that throws still counts as an attempt and delays
            // the next refresh by 30 seconds.
            PublicationLastAttempt = DateTime.UtcNow;

            // The publication, or revocation when revoke is true, travels as content of a network
            // status request addressed to the adapter's local address.
            var control = NetworkMessageFactory.CreateServicePublication(Adapter, this, ServiceName, revoke);
            var request = NetworkMessageFactory.CreateNetworkStatusRequest(this, Adapter.LocalAddress);

            request = request.WithContent(control);

            Send(request);
        }

        protected override bool ReceiveNetworkStatusResponse(NetworkStatusMessage nes)
        {
            var handled = false;

            // Only the first ServiceResolverElement counts; a response without one is left
            // unhandled.
            var value = nes.Contents.OfType<ServiceResolverElement>().FirstOrDefault();

            if (value is object)
            {
                // The same success or failure is read differently per state: in Setup it completes
                // setup, in Stopping it completes cleanup, in Ready it only stamps
                // PublicationLastSuccess; a failure in any of them queues an ErrorEvent, using a
                // default message when ErrorMessage is null.
                if (State is Setup)
                {
                    if (value.StatusCode == ServiceResolverStatusCode.Successful)
                    {
                        QueueEvent(new SetupCompleteEvent());
                    }
                    else
                    {
                        QueueEvent(new ErrorEvent(new ServicePublicationException(value.ErrorMessage ?? @"E4050-14: service publication unsuccessful.")));
                    }

                    handled = true;
                }
                else
                if (State is Stopping)
                {
                    if (value.StatusCode == ServiceResolverStatusCode.Successful)
                    {
                        QueueEvent(new CleanupCompleteEvent());
                    }
                    else
                    {
                        QueueEvent(new ErrorEvent(new ServicePublicationException(value.ErrorMessage ?? @"E4051-01: service revokation unsuccessful.")));
                    }

                    handled = true;
                }
                else
                if (State is Ready)
                {
                    if (value.StatusCode == ServiceResolverStatusCode.Successful)
                    {
                        PublicationLastSuccess = DateTime.UtcNow;
                    }
                    else
                    {
                        QueueEvent(new ErrorEvent(new ServicePublicationException(value.ErrorMessage ?? @"E4052-02: service publication unsuccessful.")));
                    }

                    handled = true;
                }
            }

            // Responses arriving in states other than Setup, Stopping and Ready return false.
            return /* was handled */ handled;
        }

        #endregion

        #region event-classes

        // ==================================================

        private class RelayMessageEvent: EventBase
        {
            public readonly RelayMessage Message;

            public RelayMessageEvent(RelayMessage message)
            {
                Message = message;
            }
        }

        #endregion

        #region private

        // ==================================================

        private string GetRelaySessionKey(RelayMessage relay)
        {
            // For example, a sender whose SAddress is A7 with session 12 gives the key A7:12.
            return (relay.Sender.SAddress + @":" + relay.Session);
        }

        private StubContext GetEntry(RelayMessage relay)
        {
            // Must run during event processing.
            DebugVerifier.Assert(IsProcessing);

            var key = GetRelaySessionKey(relay);

            if (!_relaymap.TryGetValue(key, out var context))
            {
                Trace(ShowIO, $"M3971-19: STUB session {key.Quote()} create ...");

                context = new StubContext(this, key, relay);
                lock (_relaymap)
                {
                    _relaymap.Add(key, context);
                }
            }
            else
            {
                throw new System.NotSupportedException("TODO: secondary relay-message to [" + context + "].");
            }

            return context;
        }

        #endregion
    }
}
