/*
 * Resolves a named contingent's service endpoints, then runs client operations against those
 * nodes, with all work driven through the node's own event queue. Start and Execute queue events,
 * and the first of them moves the node from its initial state to Starting, which sends a service
 * lookup. Callers park in a ready-waiter queue until a lookup result with at least one node moves
 * the node to Ready, or until a 5-second timeout moves it to Failed. Operations that need access
 * first get a ticket through TicketEvent, and each outgoing message is then addressed,
 * timestamped, registered by timestamp and given a token through TokenEvent. Responses go back to
 * their operation by request timestamp, master messages by consensus key, and notifications to
 * registered listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BRIVOTEC.Components;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Client.Abstract;
using BRIVOTEC.Consensus.Client.Collection;
using BRIVOTEC.Consensus.Client.Events;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using Common;
using Common.Stateful;
using ApplicationException = System.ApplicationException;

namespace BRIVOTEC.Consensus.Client
{
    //--//

    /// <summary>
    /// Client node specialized for communication with a CUBE Consensus contingent.
    /// </summary>
    public class ContingentClientNode : UserNetworkNode, IContingentClientNode, IOperationContext
    {
        //--//

        protected class Starting : StatefulObject.StateBase
        {
            /// <summary>
            /// UTC time the Starting state was created; ContingentRegister compares it with the
            /// current time to give up after 5 seconds without any nodes.
            /// </summary>
            public DateTime TimeEntered { get; }

            public Starting()
            {
                TimeEntered = DateTime.UtcNow;
            }
        }

        protected class Ready : StatefulObject.StateBase
        {
            public Ready()
            {
            }
        }

        protected class Failed : StatefulObject.StateBase
        {
            /// <summary>
            /// Kept on the state so Start calls that arrive after the failure can complete with the
            /// same error, and so OnEnterState can complete every parked waiter with it.
            /// </summary>
            public Exception Error { get; }

            public Failed(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Its task is what Start returns. ProcessStart either completes it at once or parks it in
        /// the ready-waiter queue until the state changes.
        /// </summary>
        protected class StartEvent : StatefulObject.WaitableEventTaskBase<int>
        {
            public StartEvent()
            {
            }
        }

        protected class ServiceLookupRestartEvent : StatefulObject.EventBase
        {
            public ServiceLookupRestartEvent()
            {
            }
        }

        /// <summary>
        /// The same instance can be handled several times: once from Execute, again when it is
        /// requeued on entering Ready, and again from OperationTicketCompletion after a delayed
        /// ticket.
        /// </summary>
        protected class OperationBeginEvent : StatefulObject.WaitableEventTaskBase<Operation>
        {
            public Operation Operation { get; }

            public OperationBeginEvent(Operation operation)
            {
                Operation = operation;
                // Result is preset to the operation, so the task returned by Execute yields the
                // operation itself once completed.
                Result = operation;
            }

            public override string ToString()
            {
                return GetType().Name + "(" + Operation + ")";
            }
        }

        protected class OperationCompleteEvent : StatefulObject.EventBase
        {
            /// <summary>
            /// Carries the original begin event so that completion finishes the very task Execute
            /// handed out.
            /// </summary>
            public OperationBeginEvent E { get; }

            public OperationCompleteEvent(OperationBeginEvent e)
            {
                E = e;
            }
        }

        protected class ServiceLookupResultEvent : StatefulObject.EventBase
        {
            public ServiceResolverElement SRE { get; }

            public ServiceLookupResultEvent(ServiceResolverElement sre)
            {
                SRE = sre;
            }
        }

        protected class SynchronizeEvent : StatefulObject.EventBase
        {
            public Action Action { get; }

            /// <summary>
            /// Lets an operation run an action inside this node's event handling, through
            /// IOperationContext.Synchronize.
            /// </summary>
            public SynchronizeEvent(Action action)
            {
                Action = action;
            }
        }

        protected class TickEvent : StatefulObject.EventBase
        {
            public TickEvent()
            {
            }
        }

        /// <summary>
        /// Gathers the messages produced while handling one incoming message; OnTransact returns
        /// Output as the reply set.
        /// </summary>
        protected class TransactContext : IDisposable
        {
            public Message Input { get; }

            public List<Message> Output { get; }

            public TransactContext(Message input)
            {
                Input = input;
                Output = new List<Message>();
            }

            /// <summary>
            /// Does nothing, so the using block in OnTransact only scopes the context and leaves
            /// Output readable afterwards.
            /// </summary>
            public void Dispose()
            {
            }
        }

        //--//

        public string ContingentName { get; }

        /// <summary>
        /// Filled from service lookup results. Its Count decides the move to Ready, and NodeSelect
        /// picks recipients for messages that have none.
        /// </summary>
        private ClientContingentMonitor Nodes { get; }

        /// <summary>
        /// Maps a consensus key to the mastered operations registered under it, so master messages
        /// for that key reach them; every access locks it.
        /// </summary>
        private readonly Dictionary<ConsensusKey, OperationEntry> _operations;
        /// <summary>
        /// Maps a request's timestamp to the operation that sent it. An entry is added when a
        /// request is prepared and removed when its first response arrives; Dictionary.Add throws
        /// if two requests share a timestamp.
        /// </summary>
        private readonly Dictionary<DateTime, Operation> _operationrequests;

        public QuotaManager QuotaManager { get; }
        
		protected Random Random { get; }
		/// <summary>
		/// Set after each lookup result. While Ready, ProcessTick starts a new lookup once this is
		/// more than 10 seconds old.
		/// </summary>
		protected DateTime LastLookupCompleted { get; private set; }

        /// <summary>
        /// Locked for registration changes; OnNotificationReceived copies it before calling
        /// listeners.
        /// </summary>
        private readonly HashSet<IContingentClientNotificationListener> _notificationlisteners = new HashSet<IContingentClientNotificationListener>();

        /// <summary>
        /// Holds Start and Execute events that arrive while Starting. They are requeued on Ready
        /// and completed with the error on Failed.
        /// </summary>
        private readonly WaitableEventQueue<WaitableEvent> _readywaiters;

        public event ContingentTicketEventHandler TicketEvent;
        public event AccessTokenEventHandler TokenEvent;

        //--//

        public ContingentClientNode(INetworkAdapter adapter, string contingent)
            : base(adapter, null)
        {
            // A null contingent name throws before any handler or tick subscription is set up.
            ContingentName = contingent ?? throw new ArgumentNullException(nameof(contingent));

            Nodes = new ClientContingentMonitor();
            QuotaManager = new QuotaManager();
            Random = new Random();

            _operations = new Dictionary<ConsensusKey, OperationEntry>();
            _readywaiters = new WaitableEventQueue<WaitableEvent>();
            _operationrequests = new Dictionary<DateTime, Operation>();

            // Message types are registered before handlers and the tick subscription, so incoming
            // messages can be recognised from the first event.
            ConsensusCommonSetup.RegisterMessageTypes();

            AddHandler<OperationBeginEvent>(ProcessOperationBegin);
            AddHandler<OperationCompleteEvent>(ProcessOperationComplete);
            // A restart sends a fresh lookup request in any state; the result comes back through
            // OnResponseReceived.
            AddHandler<ServiceLookupRestartEvent>(_=> ServiceLookupRequestBegin());
            AddHandler<ServiceLookupResultEvent>(ProcessServiceLookupResult);
            AddHandler<SynchronizeEvent>(ProcessSynchronize);
            AddHandler<StartEvent>(ProcessStart);
            AddHandler<TickEvent>(ProcessTick);

            // Each adapter tick only queues a TickEvent, so the refresh check runs inside the
            // node's own event handling.
            Adapter.Tick += OnAdapterTick;
        }

        void OnAdapterTick(object sender, EventArgs e)
        {
            QueueEvent(new TickEvent());
        }

        //--//

        protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(ConsensusClientEventsTraceFlag));

        protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(ConsensusClientStateTraceFlag));

        public override bool ShowIO => ClassTrace.IsTraceEnabled(typeof(ConsensusClientIOTraceFlag));

        public override string ToString()
        {
            return "CCN(" + Address + ")";
        }

        //--//

        private void Check(bool condition, string message = null)
        {
            // Throws ApplicationException, with the default coded message when none is given. Here
            // it guards the operation context and the not-yet-started rule for ticket failures.
            if (!condition)
            {
                throw new ApplicationException(message ?? "E4756-17: CUBE client CHECK failed.");
            }
        }

        //--//

        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            // Base handling runs first, then the state-specific step.
            base.OnEnterState(snew);

            if (snew is Starting)
            {
                // Entering Starting sends the first lookup request.
                ServiceLookupRequestBegin();
            }
            else if (snew is Ready)
            {
                // Each parked event is queued again so that its handler now runs in Ready: a Start
                // completes with no error and an operation begins.
                _readywaiters.Requeue(e => QueueEvent(e));
            }
            else if (snew is Failed f)
            {
                // Waiters are completed with the stored error instead of being run.
                _readywaiters.Complete(f.Error);
            }
        }

        public Task Start()
        {
            // Can be called more than once; each call gets its own event and task.
            return QueueEvent(new StartEvent()).Task;
        }

        public Task<Operation> Execute(Operation operation)
        {
            // The task completes when the operation completes or fails to start, and its value is
            // the same operation.
            return QueueEvent(new OperationBeginEvent(operation)).Task;
        }

        //--//

        bool IOperationContext.IsProcessing => IsProcessing;

        void IOperationContext.Synchronize(Action action)
        {
            // Queued rather than run inline, so the action runs in order with the node's other
            // events.
            QueueEvent(new SynchronizeEvent(action));
        }

        NetworkAddress IOperationContext.SelectNode(params NetworkAddress[] addresses)
        {
            // Delegates to the monitor's selection among the given addresses.
            return Nodes.NodeSelect(addresses);
        }

        void IOperationContext.Send(Operation operation, Message message)
        {
            OperationMessageSend(operation, message);
        }

        void IOperationContext.Done(Operation operation)
        {
            // Only keyed operations with a non-null key are handled; any other operation is
            // ignored without a warning.
            var done = false;

            if (operation is ConsensusKeyOperation ck && ck.Key is ConsensusKey key)
            {
                // Passing false means no entry is created for an unknown key, which then produces
                // the not-registered warning.
                var entry = GetOperationEntry(key, false);
                if (entry != null)
                {
                    // After a successful removal the whole key entry is dropped from _operations.
                    if (entry.Remove(operation))
                    {
                        done = true;
                        ClearOperationEntry(key);
                    }
                }
                else
                {
                    Warning(true, $"W4756-18: CUBE client OPERATION [{operation}] was not registered.");
                }

                if (!done)
                {
                    Warning(true, $"W5244-06: CUBE client OPERATION [{operation}] was not removed from operation entry {key}.");
                }
            }
        }

        //--//

        public NetworkAddress[] ContingentNodes
        {
            // Read live from the monitor on every access.
            get { return Nodes.GetContingentNodes(); }
        }

        //--//

        protected override IEnumerable<Message> OnTransact(Message message)
        {
            TransactContext context;

            using (context = new TransactContext(message))
            {
                // The branch order matters: master messages first, then responses that match a
                // registered request timestamp, then notifications, and base handling last.
                if (message is MasterMessage master)
                {
                    ReceiveMasterMessage(context, master);
                }
                else if (message.IsResponse &&
                         LookupOperationByRequestTimestamp(message.RequestTimestamp) is Operation operation)
                {
                    // Only a response whose RequestTimestamp is still registered reaches this
                    // point.
                    ReceiveOperationResponse(context, message, operation);
                }
                else if (message is NotificationMessage notify)
                {
                    if (notify.IsRequest)
                    {
                        // Only request notifications go to listeners; a notification response is
                        // only warned about.
                        OnNotificationReceived(notify);
                    }
                    else
                    {
                        Warning(true, $"W5239-06: message [{notify}] was not used.");
                    }
                }
                else
                {
                    Warning(false, $"W3963-04: client did not use message [{message}].");
                    // Unmatched messages go to base handling, and whatever it returns is added to
                    // the replies.
                    context.Output.AddRange(base.OnTransact(message));
                }
            }

            return context.Output;
        }

        private void ReceiveMasterMessage(TransactContext context, MasterMessage master)
        {
            // Passing false means a master message for an unknown key creates no entry and
            // produces no output.
            var entry = GetOperationEntry(master.Key, false);
            if (entry != null)
            {
                foreach (var operation in entry.Operations)
                {
                    // Every operation registered under the key receives the message. Its output
                    // then passes through Transact7 for addressing and tokens.
                    var output = operation.Transact(master);
                    Transact7(context, operation, output);
                }
            }
        }

        private void ReceiveOperationResponse(TransactContext context, Message message, Operation operation)
        {
            lock (_operationrequests)
            {
                // The mapping is removed first, so only the first response with a given request
                // timestamp reaches the operation; later ones fall through to the other OnTransact
                // branches.
                _operationrequests.Remove(message.RequestTimestamp);
            }

            // ToArray runs the operation's transact at once, before any output is prepared.
            var output = operation.Transact(message).ToArray();

            Transact7(context, operation, output);
        }

        protected override bool OnResponseReceived(Message message)
        {
            var handled = false;

            if (message is NetworkStatusMessage statusMessage)
            {
                // Only the first ServiceResolverElement of a status response is used, and its
                // processing is queued rather than done here.
                if (statusMessage.IsResponse && statusMessage.Contents.OfType<ServiceResolverElement>().FirstOrDefault() is ServiceResolverElement ssle)
                {
                    QueueEvent(new ServiceLookupResultEvent(ssle));
                    handled = true;
                }
            }
            else if (message is TransmissionStatusMessage transmission)
            {
                // A transmission status is only logged; handled stays false, so base handling
                // still sees it.
                Log.Restraint("[{0,-30}] TODO: transmission-status ({1}, {2}): {3}", this, transmission.Sender, transmission.StatusCode, transmission.ReasonText);
            }

            if (!handled)
            {
                // Anything not handled here goes to base handling.
                handled = base.OnResponseReceived(message);
            }

            return handled;
        }

        //--//

        private void ProcessStart(StartEvent e)
        {
            var waiting = false;
            // Stays null for Ready, so a Start in Ready completes with no error.
            Exception complete = null;
            try
            {
                if (State is StatefulObject.Initial)
                {
                    SetState(new Starting());
                }

                if (State is Starting)
                {
                    // Takes the queue's own answer; if Enqueue returns false, the event completes
                    // below at once with no error.
                    waiting = _readywaiters.Enqueue(e);
                }
                else if (State is Ready)
                {
                }
                else if (State is Failed fail)
                {
                    complete = fail.Error;
                }
                else
                {
                    // Reached only for a state other than Initial, Starting, Ready or Failed.
                    throw new InvalidOperationException($"E4762-26: cannot start in state [{State}].");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from SetState, completes the Start task instead of
                // propagating.
                complete = ex;
            }

            if (!waiting)
            {
                e.Complete(complete);
            }
        }

        private void ProcessServiceLookupResult(ServiceLookupResultEvent e)
        {
            var sre = e.SRE;
            Trace(Verbose,
                $"M4776-17: CUBE client service resolver result [{sre.StatusCode}] with {sre.Endpoints?.Count} record(s):",
                ObjectDebugFormatter.ToDebugString(sre));

            // Endpoints are registered before LastLookupCompleted is stamped, so a move to Ready
            // happens inside ContingentRegister.
            ContingentRegister(sre.Endpoints);
            LastLookupCompleted = DateTime.UtcNow;
        }

        /// <summary>
        /// Unlike ProcessStart, this treats Failed as an error: a late Execute completes with an
        /// InvalidOperationException rather than with the stored failure.
        /// </summary>
        private void ProcessOperationBegin(OperationBeginEvent e)
        {
            bool waiting = false;
            Exception complete = null;

            try
            {
                if (State is StatefulObject.Initial)
                {
                    SetState(new Starting());
                }

                if (State is Starting)
                {
                    // Enqueue's result is ignored here; the event always stays pending.
                    _readywaiters.Enqueue(e);
                    waiting = true;
                }
                else if (State is Ready)
                {
                    // Completion arrives later through OperationCompleteEvent, so the task stays
                    // pending even when a ticket is still outstanding.
                    OperationBegin(e);
                    waiting = true;
                }
                else
                {
                    throw new InvalidOperationException($"E4068-18: operation cannot start in state [{State}].");
                }
            }
            catch (Exception ex)
            {
                Warning(true, $"E4068-19: CUBE client [{e.Operation}] failed to start [{ex.GetType().Name}]: {ex.Message}", ex);
                // Exceptions from ticket acquisition or the first sends end here and complete the
                // Execute task with that exception.
                complete = ex;
            }

            if (!waiting)
            {
                e.Complete(complete);
            }
        }

        private void ProcessOperationComplete(OperationCompleteEvent e)
        {
            // Completion is handed to the deferred worker so that it runs outside this handler.
            // Operation.Error is null on success, so the task then completes normally.
            DeferredCompletionWorker.Instance.QueueWork(() => e.E.Complete(e.E.Operation.Error));
        }

        private void ProcessSynchronize(SynchronizeEvent e)
        {
            // Runs inline as part of event processing.
            e.Action();
        }

        private void ProcessTick(TickEvent e)
        {
            if (State is Ready)
            {
                // If a lookup completed at t, every tick after t+10 s queues a restart until a new
                // result updates LastLookupCompleted.
                if (LastLookupCompleted.AddSeconds(10) < DateTime.UtcNow)
                {
                    QueueEvent(new ServiceLookupRestartEvent());
                }
            }
        }

        //--//

        private void Transact7(TransactContext context, Operation operation, IEnumerable<Message> output)
        {
            // With an operation, each message is prepared and protected. A message still waiting
            // for a token is left out of the replies and later sent by MessageTokenComplete. With
            // no operation, output passes through unchanged.
            if (operation != null)
            {
                foreach (var message in output)
                {
                    var msg = OperationMessagePrepare(operation, message);

                    if (OperationMessageProtect(operation, msg))
                    {
                        context.Output.Add(msg);
                    }
                }
            }
            else
            {
                context.Output.AddRange(output);
            }
        }

        //--//

        private void ServiceLookupRequestBegin()
        {
            // Goes out through Send, not as a transact reply; the result arrives as a status
            // response.
            Send(CreateServiceLookupRequest(ContingentName, 1));
        }

        private void ContingentRegister(List<ServiceEndpointDescriptor> endpoints)
        {
            foreach (var ssed in endpoints)
            {
                // Each endpoint is bound on the adapter and recorded on its node entry, which is
                // created when missing.
                Adapter.Bind(ssed, BindAction.Bind);

                Nodes.GetNodeEntry(ssed.ServiceAddress, true).WithEndpoint(ssed);
            }

            // Only Starting changes state here; in Ready new endpoints are recorded without any
            // state change.
            if (State is Starting state)
            {
                // Example: Starting entered at t. A result with no nodes at t+3 s sets a 1-second
                // retry, and an empty result at t+6 s moves the node to Failed.
                if (0 < Nodes.Count)
                {
                    Trace(true, $"M4776-20: CUBE contingent found {Nodes.Count} nodes.");
                    SetState(new Ready());
                }
                else if (state.TimeEntered.AddSeconds(5) < DateTime.UtcNow)
                {
                    Exception ex = new ApplicationException("E4776-19: CUBE contingent services unavailable.");
                    SetState(new Failed(ex));
                }
                else
                {
                    Timers.SetTimeout("service-lookup-retry", 1.0, () => QueueEvent(new ServiceLookupRestartEvent()));
                }
            }
            else if (State is Ready)
            {
            }
        }

        private Operation LookupOperationByRequestTimestamp(DateTime qts)
        {
            Operation operation;
            lock (_operationrequests)
            {
                // Leaves null when the timestamp is unknown, so OnTransact moves on to its next
                // branch.
                _operationrequests.TryGetValue(qts, out operation);
            }

            return operation;
        }

        //--//

        private void OperationBegin(OperationBeginEvent e)
        {
            var operation = e.Operation;
            // An operation already bound to this node is accepted again, as happens when its begin
            // event is requeued after a ticket arrives; binding to another context throws.
            Check(operation.Context == null || this == operation.Context);
            operation.Context = this;

            if (operation.IsTicketRequired)
            {
                Trace(false, $"M4762-27: CUBE client [{operation}] get ticket ...");
                // When the ticket is pending, begin stops here, and OperationTicketCompletion
                // later queues the same begin event again.
                if (!OperationTryGetTicket(e))
                {
                    return;
                }
            }

            Trace(false, $"M4076-01: CUBE client [{operation}] start ...");

            if (operation is MasteredOperation masteredOperation)
            {
                // Mastered operations are registered under their key before any message goes out,
                // so master replies for that key can reach them.
                GetOperationEntry(masteredOperation.Key, true).Add(operation);
            }

            operation.Completed += delegate (object sender, EventArgs args)
            {
                // Completion is queued as an event, so ProcessOperationComplete finishes the
                // Execute task from the event queue.
                QueueEvent(new OperationCompleteEvent(e));
            };

            foreach (var output in operation.Transact())
            {
                // The operation's first messages go out through the same prepare, protect and send
                // path as later ones.
                OperationMessageSend(operation, output);
            }
        }

        private bool OperationTryGetTicket(OperationBeginEvent trigger)
        {
            bool ready;

            var operation = trigger.Operation;

            // The handler must either set Ticket at once or mark the request pending and call
            // CompletionCallback later; doing neither throws.
            if (TicketEvent != null)
            {
                var cta = new ContingentTicketEventArgs();
                cta.ContingentName = ContingentName;
                cta.Security = operation.Security;
                cta.CompletionCallback = (IContingentAccessTicket t, Exception r) => OperationTicketCompletion(trigger, t, r);

                TicketEvent(this, cta);

                if (cta.Ticket != null)
                {
                    //--//
                    operation.Ticket = cta.Ticket;
                    //--//

                    ready = true;
                }
                else if (cta.IsPending)
                {
                    ready = false;
                }
                else
                {
                    throw new ApplicationException("E4762-29: access-ticket unavailable.");
                }
            }
            else
            {
                // Both exceptions propagate to ProcessOperationBegin, which completes the Execute
                // task with them.
                throw new NotSupportedException("E4762-28: access-ticket handler unavailable.");
            }

            return ready;
        }

        private void OperationTicketCompletion(OperationBeginEvent trigger, IContingentAccessTicket ticket, Exception exception)
        {
            if (exception != null || ticket == null)
            {
                // A ticket failure is only valid before the operation has started.
                Check(!trigger.Operation.WasStarted);
                trigger.Operation.SetFailed(exception ?? new ApplicationException("E4762-30: ticket not received."));
                // Queuing completion here finishes the Execute task with the failure even though
                // the operation never ran.
                QueueEvent(new OperationCompleteEvent(trigger));
            }
            else if (ticket != null)
            {
                trigger.Operation.Ticket = ticket;
                // The original begin event is queued again, so ProcessOperationBegin runs the
                // operation, now holding its ticket.
                QueueEvent(trigger);
            }
        }

        private Message OperationMessagePrepare(Operation operation, Message message)
        {
            if (message.Sender == null)
            {
                message.Sender = Address;
            }

            if (message.Recipient == null)
            {
                // A message with no recipient goes to a node the monitor picks; the warning below
                // is skipped for InsertRequest.
                message.Recipient = Nodes.NodeSelect();

                if (!(message is InsertRequest))
                {
                    Warning(true, $"W5246-04: selected random node {message.Recipient.ToPrintableString()} for [{message}].");
                }
            }

            // A default timestamp counts as unset, and a fresh one is taken from TimestampFactory.
            if (default(DateTime) == message.Timestamp)
            {
                message.Timestamp = TimestampFactory.GetNextTimestamp();
            }

            if (message.IsRequest)
            {
                lock (_operationrequests)
                {
                    // Registering by timestamp lets ReceiveOperationResponse route the response
                    // back to this operation.
                    _operationrequests.Add(message.Timestamp, operation);
                }
            }

            // Every prepared message must have a recipient by now, because the token request in
            // OperationMessageProtect depends on it.
            DebugVerifier.Assert(message.Recipient != null);

            return message;
        }

        private bool OperationMessageProtect(Operation operation, Message message)
        {
            bool ready;

            // Only operations holding a ticket need a token; all others are ready at once.
            if (operation.Ticket is IContingentAccessTicket ticket)
            {
                if (TokenEvent != null)
                {
                    // The token is requested for this operation's security, its ticket and this
                    // message's recipient.
                    var ctae = new AccessTokenEventArgs(operation.Security, ticket, message.Recipient);
                    ctae.CompletionCallback = (t, r) => MessageTokenComplete(operation, message, t, r);

                    TokenEvent(this, ctae);

                    if (ctae.IsPending)
                    {
                        // The message is withheld; MessageTokenComplete later adds the token and
                        // sends it directly.
                        ready = false;
                    }
                    else if (ctae.Token is byte[] token)
                    {
                        SetMessageToken(message, token);
                        ready = true;
                    }
                    else
                    {
                        throw new ApplicationException("E4764-10: access-token was not received.");
                    }
                }
                else
                {
                    throw new ApplicationException("E4764-09: token event not supported.");
                }
            }
            else
            {
                ready = true;
            }

            return ready;
        }

        private void SetMessageToken(Message message, byte[] token)
        {
            // Relay messages carry the token in their setup data, which is created when missing.
            // Other messages that are neither relay nor contingent get only a warning and no
            // token.
            if (message is RelayMessage relay)
            {
                relay.Setup = relay.Setup ?? new RelaySetupData();
                relay.Setup.AccessToken = token;
            }
            else if (message is ContingentMessage msg)
            {
                msg.AccessToken = token;
            }
            else
            {
                Warning(true, $"E5205-16: message [{message}] did not support access-token.");
            }
        }

        //--//

        private void MessageTokenComplete(Operation operation, Message message, byte[] token, Exception error)
        {
            if (error == null)
            {
                SetMessageToken(message, token);
                Send(message);
            }
            else
            {
                // The error is pruned before it is logged and stored as the operation's failure;
                // the message is not sent.
                error = error.PruneToSignificant();
                Warning(true, "W4764-11: CUBE client token acquisition failed: " + error.Message, error);
                operation.SetFailed(error);
            }
        }

        //--//

        private void OperationMessageSend(Operation operation, Message message)
        {
            // The message is changed in place, so the returned reference is not needed.
            OperationMessagePrepare(operation, message);

            // A pending token means the send is done later by MessageTokenComplete.
            if (!OperationMessageProtect(operation, message))
            {
                return;
            }

            Send(message);
        }

        private void OnNotificationReceived(NotificationMessage notify)
        {
            IEnumerable<IContingentClientNotificationListener> listeners;
            lock (_notificationlisteners)
            {
                // The snapshot lets listeners register or unregister during a notification without
                // changing the set being enumerated.
                listeners = _notificationlisteners.ToList();
            }

            foreach (var listener in listeners)
            {
                // Listeners receive only the notification's key.
                listener.Notify(notify.Key);
            }
        }

        bool IContingentClientNode.RegisterNotificationListener(IContingentClientNotificationListener listener, bool remove)
        {
            bool status;

            lock (_notificationlisteners)
            {
                if (!remove)
                {
                    // Status is false for a duplicate add or for removing a listener that was
                    // never registered.
                    status = _notificationlisteners.Add(listener);
                }
                else
                {
                    status = _notificationlisteners.Remove(listener);
                }
            }

            return status;
        }

        //--//

        private OperationEntry GetOperationEntry(ConsensusKey key, bool createif)
        {
            OperationEntry entry;

            lock (_operations)
            {
                // The non-short-circuit & always runs TryGetValue. A missing key creates an entry
                // only when createif is true, and otherwise entry stays null.
                if (!_operations.TryGetValue(key, out entry) & createif)
                {
                    entry = new OperationEntry();
                    _operations.Add(key, entry);
                }
            }

            return entry;
        }

        private void ClearOperationEntry(ConsensusKey key)
        {
            lock (_operations)
            {
                // Entries cannot be NULL, by construction!
                if (_operations.Remove(key))
                {
                    // The trace fires when the last key entry is removed.
                    if (_operations.Count == 0)
                    {
                        Trace(false, $"M4756-21: CUBE client all operations done.");
                    }
                }
            }
        }

        //--//

        INetworkAdapter IContingentClientNode.Adapter => Adapter;
    }
}
