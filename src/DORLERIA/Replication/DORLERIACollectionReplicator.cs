/*
 * Keeps one database collection in step with a remote repository through a single-threaded event
 * state machine. Callers queue action events (bind, status, push, pull, unbind) and lifecycle
 * events (manifest, close, dispose), and each is handled in the current state. The first action
 * moves the machine from Initial into Setup, which binds the collection and installs its manifest.
 * Later actions run one at a time in a Working state, and any that arrive meanwhile wait in a
 * pending queue. Each piece of asynchronous work reports back by queueing a CompleteEvent, which
 * chooses the next state. Close first runs a final push; dispose then closes and ends in Final.
 */
using Common;
using Common.Data;
using Common.Logging;
using Common.Statistics;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Collections.Generic;
using global::Security.Context;

using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Configuration;
using DORLERIA.Database;
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Notifications;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Replication.Abstract;
using DORLERIA.Replication.Data;
using DORLERIA.Replication.IO;
using DORLERIA.Security;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using N = DORLERIA.Namespaces;
using DORLERIA.Extensions;

namespace DORLERIA.Replication
{
    /// <summary>
    /// Implements IReplicatorContext so the bind, push and pull tasks it creates can use its
    /// repository, security context and collection protection keys.
    /// </summary>
    public class DORLERIACollectionReplicator : Common.Stateful.StatefulObject, IReplicator, IReplicatorContext
    {
        /// <summary>
        /// Tags each action event; ActionStart traces it and ProcessComplete checks it to detect
        /// the push that ends a close.
        /// </summary>
        protected enum ActionCode
        {
            Status = 0,
            Bind = 1,
            Push = 2,
            Pull = 3,
            UnBind = 4
        }

        /// <summary>
        /// Entered once, from Initial, by the first action; entering it starts SetupWork.
        /// </summary>
        private class Setup: StateBase
        {
            public Setup() { }
        }

        private class Ready: StateBase
        {
            public Ready() { }
        }

        /// <summary>
        /// Holds the action being run and the state to return to on success: the Ready instance for
        /// scheduled work, or a new Closed for the push started by InitiateClosing.
        /// </summary>
        private class Working: StateBase
        {
            public Working(StateBase next, IActionEvent trigger)
            {
                Trigger = trigger;
                NextState = next;
            }

            public StateBase NextState { get; }
            public IActionEvent Trigger { get; }
        }
        
        /// <summary>
        /// Reached only from Failed, when an unbind action arrives; entering it runs UnBindWork
        /// with isaction false.
        /// </summary>
        private class UnBinding: StateBase
        {
            public UnBinding(UnBindEvent e)
            {
                Trigger = e;
            }

            public UnBindEvent Trigger { get; }
        }

        /// <summary>
        /// Keeps the state it failed from and the error; on entry every pending action is completed
        /// with that error.
        /// </summary>
        private class Failed: StateBase
        {
            public Failed(StateBase previous, Exception error)
            {
                Previous = previous;
                Error = error;
            }

            public StateBase Previous { get; }
            public Exception Error { get; }
        }

        private class Closed: StateBase
        {
            public Closed() { }
        }

        private class Disposing: StateBase
        {
            public Disposing() { }
        }

        /// <summary>
        /// Lets ProcessComplete and ProcessSchedule handle any action event without knowing its
        /// result type.
        /// </summary>
        private interface IActionEvent
        {
            ActionCode Action { get; }
            void Complete(Exception error);
        }

        private abstract class ActionEvent<R> : WaitableEventTask<R>, IActionEvent
        {
            public ActionEvent(ActionCode code) => Action = code;
            public ActionCode Action { get; }
            public override string ToString() => GetType().Name;
        }

        private class BindEvent : ActionEvent<CollectionPublisherStatus>
        {
            public BindEvent() : base(ActionCode.Status) { }
        }

        /// <summary>
        /// Answered from the cached PublisherStatus by StatusInquire, with no repository round
        /// trip.
        /// </summary>
        private class SetupEvent: ActionEvent<CollectionPublisherStatus>
        {
            public SetupEvent(): base(ActionCode.Status) { }
        }

        private class PullEvent: ActionEvent<ReplicationResult>
        {
            public PullEvent(): base(ActionCode.Pull) { }
        }

        private class PushEvent: ActionEvent<ReplicationResult>
        {
            public PushEvent(): base(ActionCode.Push) { }
        }

        private class UnBindEvent: ActionEvent<CollectionPublisherStatus>
        {
            public UnBindEvent() : base(ActionCode.UnBind) { }
        }

        /// <summary>
        /// Queued at most once per batch of repository notifications; see OnRepositoryNotification.
        /// </summary>
        private class NotifyEvent : EventBase { }

        /// <summary>
        /// Carries the outcome of setup, action or unbind work; a null Error means success.
        /// </summary>
        private class CompleteEvent: EventBase
        {
            public CompleteEvent(Exception error) => Error = error;
            public Exception Error { get; }
            public override string ToString() => base.ToString() +
                (Error != null ? " (" + Error.GetType().Name + ")" : "");
        }

        /// <summary>
        /// Its task completes once the manifest has been stored and the public flag updated.
        /// </summary>
        private class ManifestEvent: WaitableEventTaskBase<IPublicationManifest, int>
        {
            public ManifestEvent(IPublicationManifest parameters) : base(parameters) { }
        }

        private class ScheduleEvent: EventBase { }
        /// <summary>
        /// Its task completes when the machine reaches Closed or Final, or at once if nothing has
        /// to wait.
        /// </summary>
        private class CloseEvent: WaitableEventTaskBase<int> { }
        private class DisposeEvent: WaitableEventTaskBase<int> { }
        /// <summary>
        /// Queued on entering Closed while a dispose is waiting, to finish the move to Final.
        /// </summary>
        private class DisposedEvent: EventBase { }

        /// <summary>
        /// SHA-256 of the collection URI, computed on first use; it is used as the listener key for
        /// notifications.
        /// </summary>
        private readonly Lazy<byte[]> _collectionkey;

        /// <summary>
        /// Actions that arrived during Setup or Working; entering Ready turns them into Working one
        /// at a time through ScheduleEvent.
        /// </summary>
        private readonly WaitableEventQueue<WaitableEvent> _pendingactions;
        /// <summary>
        /// Collection protection keys by key identifier; also the lock object for every key access,
        /// since tasks read keys off the event thread.
        /// </summary>
        private readonly Dictionary<string, ICollectionProtectionKey> _pkmap;

        /// <summary>
        /// Unfinished Close callers; a non-empty queue is what WasCloseRequested means.
        /// </summary>
        private readonly WaitableEventQueue<CloseEvent> _closewaiters;
        private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
        private IPublicationManifest _publicationmanifest;
        /// <summary>
        /// Key with the latest PublicationTime, recomputed on each registration and returned for a
        /// null key id.
        /// </summary>
        private ICollectionProtectionKey _newestcpk;

        private DateTime _lastrnotify;
        /// <summary>
        /// Set by the first notification of a batch and cleared when the pull for it is queued, so
        /// many notifications cause one pull.
        /// </summary>
        private bool _notifypending;
        /// <summary>
        /// Follows the latest manifest's grant of any permission to "public"; read by IsPublic.
        /// </summary>
        private bool _ispublic;

        public bool AllowCreate { get; set; }
        /// <summary>
        /// Assigned only by SetupWork; a null value is treated as read-only by
        /// EnsureRepositoryWriteAccess.
        /// </summary>
        private ReplicationBindResult BindResult { get; set; }
        public string CollectionURI => IO.URI;
        public byte[] CollectionKey => _collectionkey.Value;
        internal int ID { get; }
        public INamespaceWithDatabase IO { get; }
        public bool IsPublic => _ispublic;
        protected IPublicationManifest Manifest => _publicationmanifest;
        protected CollectionReplicationParameters Parameters { get; }
        public CollectionPublisherStatus PublisherStatus { get; private set; }
        public IRepositoryLocator Repository => Parameters.Repository;
        public global::Security.Context.ISecurityContext Security => Parameters.Security;
        /// <summary>
        /// A new serializer is created on each access.
        /// </summary>
        protected ReplicationDataSerializer Serializer => new ReplicationDataSerializer();
        public IServiceProvider WSBUS => Parameters.WSBUS;
        public bool UseAggregation => Parameters.UseAggregation;

        /// <summary>
        /// True while any Close caller is waiting; checked on entering Ready and Failed to continue
        /// closing.
        /// </summary>
        internal bool WasCloseRequested => 0 < _closewaiters.Count;
        internal bool WasDisposeRequested => 0 < _disposewaiters.Count;
        /// <summary>
        /// Set by ProcessDispose before any waiting, so a Setup that completes afterwards goes
        /// straight to Final.
        /// </summary>
        internal bool WasDisposed { get; private set; }
        /// <summary>
        /// Set when a push finishes while a close is waiting, which marks the push run by
        /// InitiateClosing.
        /// </summary>
        internal bool WasFinalPushPerformed { get; private set; }

        /// <summary>
        /// Both arguments are required; the event handlers are registered here, so events queued
        /// later are dispatched to them.
        /// </summary>
        public DORLERIACollectionReplicator(INamespaceWithDatabase io, CollectionReplicationParameters p)
        {
            ID = ObjectIDFactory.Allocate();
            IO = io ?? throw new ArgumentNullException(nameof(io));
            Parameters = p ?? throw new ArgumentNullException(nameof(p));
            _collectionkey = new Lazy<byte[]>(() => CollectionURI.ToSHA256());

            _pkmap = new Dictionary<string, ICollectionProtectionKey>();
            _pendingactions = new WaitableEventQueue<WaitableEvent>();
            _disposewaiters = new WaitableEventQueue<DisposeEvent>();
            _closewaiters = new WaitableEventQueue<CloseEvent>();

            // All five action types share ProcessAction, which picks the state from their type and
            // not from their ActionCode.
            AddHandler<SetupEvent>(ProcessAction);
            AddHandler<PullEvent>(ProcessAction);
            AddHandler<PushEvent>(ProcessAction);
            AddHandler<BindEvent>(ProcessAction);
            AddHandler<UnBindEvent>(ProcessAction);

            AddHandler<CompleteEvent>(ProcessComplete);
            AddHandler<ScheduleEvent>(ProcessSchedule);
            AddHandler<ManifestEvent>(ProcessManifest);
            AddHandler<NotifyEvent>(ProcessNotify);
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<DisposeEvent>(ProcessDispose);
            AddHandler<DisposedEvent>(ProcessDisposed);
        }

        /// <summary>
        /// Guards the notification fields written from the repository's notification callback.
        /// </summary>
        private readonly object _syncroot = new();
        public override string ToString() => "DORLERIAReplicator(" + ID.ToString() + ")";

        protected virtual bool Verbose        => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicationVerboseTraceFlag));
        protected override bool ShowState     => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorStateTraceFlag));
        protected override bool ShowEvents    => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorEventsTraceFlag));
        protected virtual bool ShowManifest   => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorManifestTraceFlag));
        protected virtual bool ShowAggregation => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorAggregationTraceFlag));
        protected virtual bool ShowActions    => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorActionTraceFlag));
        protected virtual bool ShowChangeSets => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicatorChangeSetTraceFlag));
        protected virtual bool ShowWarnings   => Verbose;

        /// <summary>
        /// Throws ApplicationException with the given message, or a generic one, when the condition
        /// is false.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition) throw new ApplicationException(
                message ?? "M4270-15: replicator check error.");
        }

        /// <summary>
        /// Each state's work starts in its entry hook, so a SetState call is also the start of that
        /// work.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Setup)        SetupWork();
            else if (snew is Ready)   OnEnterReady();
            else if (snew is Working w)    ActionStart(w.Trigger);
            else if (snew is Failed f)     OnEnterFailed(f);
            else if (snew is UnBinding u)  UnBindWork(u.Trigger, false);
            else if (snew is Closed)
            {
                // Releases Close callers; a waiting dispose still needs DisposedEvent to move on
                // to Final.
                _closewaiters.Complete(null);
                if (WasDisposeRequested) QueueEvent(new DisposedEvent());
            }
            else if (snew is Final)
            {
                // Close callers are released here too, because a dispose can reach Final without
                // passing through Closed.
                _closewaiters.Complete();
                OnEnterFinal();
            }
        }

        /// <summary>
        /// Order matters: a waiting close wins over a dispose, which wins over pending actions, and
        /// a notification pull is queued only when nothing else is waiting.
        /// </summary>
        private void OnEnterReady()
        {
            if (WasCloseRequested) _closewaiters.Requeue(e => QueueEvent(e));
            else if (WasDisposeRequested) QueueEvent(new CloseEvent());
            else if (0 < _pendingactions.Count) QueueEvent(new ScheduleEvent());
            else ApplyNotification();
        }

        /// <summary>
        /// A null error is replaced only for the message text; pending actions receive the original
        /// value.
        /// </summary>
        private void OnEnterFailed(Failed failed)
        {
            var error = failed.Error ?? new ApplicationException(
                "E4805-02: unspecified error.");

            Warning(ShowWarnings, "W4805-01: DORLERIA replicator " + CollectionURI.Quote() +
                " failed [" + error.GetType().Name + "]:", failed.Error);

            _pendingactions.Complete(failed.Error);

            // Close waiters are turned back into CloseEvents, which ProcessClose answers in Failed
            // by moving to Closed.
            if (WasCloseRequested) _closewaiters.Requeue(e => QueueEvent(e));
            else if (WasDisposeRequested) QueueEvent(new CloseEvent());
        }

        /// <summary>
        /// Any action still queued fails with a termination error, and then Dispose callers are
        /// released.
        /// </summary>
        private void OnEnterFinal()
        {
            WasDisposed = true;
            
            _pendingactions.Complete(new ApplicationException(
                "E4372-10: DORLERIA replicator terminated."));

            _disposewaiters.Complete();
        }

        /// <summary>
        /// Guarded because the event may arrive after another event has already left Ready or
        /// emptied the queue.
        /// </summary>
        private void ProcessSchedule(ScheduleEvent e)
        {
            if (State is Ready r && 0 < _pendingactions.Count)
            {
                var action = _pendingactions.Dequeue();
                SetState(new Working(r, (IActionEvent)action));
            }
        }

        /// <summary>
        /// Either starts the action now, parks it, or completes it at once; an action that is
        /// neither started nor parked has its task finished here with any error raised.
        /// </summary>
        private void ProcessAction<R> (ActionEvent<R> e)
        {
            bool queued = false;
            Exception exception = null;

            try
            {
                // The first action of all starts setup, so the same action is parked by the next
                // test and runs after binding.
                if (State is Initial) SetState(new Setup());

                if (State is Ready r)
                {
                    SetState(new Working(r, e));
                    queued = true;
                }
                else if (State is Setup || State is Working)
                {
                    // If the queue does not accept the event, it is completed below with no error.
                    queued = _pendingactions.Enqueue(e);
                }
                else if (State is Failed && e is UnBindEvent ue)
                {
                    // In Failed only unbind is accepted; push, pull, bind and status are rejected
                    // with E4805-03.
                    SetState(new UnBinding(ue));
                }
                else
                {
                    throw new InvalidOperationException(
                        "E4805-03: cannot [" + e + "] in state [" +
                        State?.ToString() + "].");
                }
            }
            catch(Exception ex)
            {
                exception = ex;
            }

            // Started or parked actions are completed later by ProcessComplete, OnEnterFailed or
            // OnEnterFinal.
            if (!queued) e.Complete(exception);
        }

        /// <summary>
        /// Turns the outcome of the current work into the next state; outside Setup, Working and
        /// UnBinding the event is only reported.
        /// </summary>
        private void ProcessComplete(CompleteEvent e)
        {
            var error = e.Error;

            if (State is Setup)
            {
                // Disposal requested during setup skips Ready; the bind result is ignored.
                if (WasDisposed)    SetState(new Final());
                else if (error == null) SetState(new Ready());
                else                    SetState(new Failed(State, error));
            }
            else if (State is Working working)
            {
                Trace(ShowActions, "M4297-01: DORLERIA replication " +
                    working.Trigger.Action.ToString().ToUpper() + " completes ...");

                // A push seen here while a close waits is the final push, because waiting closes
                // leave Ready only through InitiateClosing.
                if (WasCloseRequested && working.Trigger.Action == ActionCode.Push)
                {
                    Trace(Verbose, "M5139-04: DORLERIA replicator PUSH completed closing procedure.");
                    WasFinalPushPerformed = true;
                }

                // The error is passed on even on success, so Failed remembers NextState, for
                // example Closed after a failed final push.
                if (error == null) SetState(working.NextState);
                else SetState(new Failed(working.NextState, error));
                // The caller's task finishes on another task, after the state has changed, so its
                // continuations do not run inside this handler.
                Task.Factory.StartNew(() => working.Trigger.Complete(error));
            }
            else if (State is UnBinding t)
            {
                // Unbinding ends in Closed whatever error it reported.
                SetState(new Closed());
            }
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// While Working the flag stays set, and OnEnterReady applies it once the action ends.
        /// </summary>
        private void ProcessNotify(NotifyEvent e)
        {
            if (State is Ready) ApplyNotification();
            else if (State is Working) return;
            else ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Completes the caller's task after storing the manifest, in any state.
        /// </summary>
        private void ProcessManifest(ManifestEvent e)
        {
            Trace(Verbose, "R4964-02: collection manifest changed:", e.Parameters.ToDebugString());
            _publicationmanifest = e.Parameters;

            // Public access follows the newest manifest: a later manifest without the grant
            // switches it off again.
            if (Manifest?.AccessControl?.IsPermissionGranted(
                "public", PublicationPermission.Any) == true)
            {
                if (!_ispublic)
                {
                    Trace(true, LogSeverity.Notice,
                        "M4964-13: collection PUBLIC access enabled.");

                    _ispublic = true;
                }
            }
            else _ispublic = false;

            // Setting the manifest does not change the state.
            e.Complete();
        }

        /// <summary>
        /// Waiters are kept only where later state changes release them; all other close requests
        /// finish at once.
        /// </summary>
        private void ProcessClose(CloseEvent e)
        {
            bool queued = false;

            // From Failed the machine closes with no final push.
            if (State is Closed || State is Final) { }
            else if (State is Ready)      { InitiateClosing(); queued = _closewaiters.Enqueue(e); }
            else if (State is Failed)     { SetState(new Closed()); }
            else if (State is Working)    { queued = _closewaiters.Enqueue(e); }
            else ReportUnhandledEvent(e);

            if (!queued) e.Complete();
        }

        /// <summary>
        /// The push returns to a new Closed state, so after a successful push the collection
        /// closes, and a failed push leads to Failed with Closed kept as its previous state.
        /// </summary>
        private void InitiateClosing()
        {
            SetState(new Working(new Closed(), new PushEvent()));
        }

        /// <summary>
        /// A second dispose only has its task completed; the flag also keeps the Dispose method
        /// from queueing again.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            bool queued = false;

            if (!WasDisposed)
            {
                // In Setup or Failed the request is reported as unhandled and completes at once,
                // but the flag is still set; ProcessComplete then goes to Final after Setup.
                WasDisposed = true;

                if (State is Ready)          
                {
                    InitiateClosing();
                    queued = _disposewaiters.Enqueue(e);
                }
                else if (State is Working)  queued = _disposewaiters.Enqueue(e);
                else if (State is Closed)   SetState(new Final());
                else ReportUnhandledEvent(e);
            }

            if (!queued) e.Complete();
        }

        /// <summary>
        /// Runs base disposal even when the state is not Closed.
        /// </summary>
        private void ProcessDisposed(DisposedEvent e)
        {
            if (State is Closed c) SetState(new Final());
            else ReportUnhandledEvent(e);
            // Calls the base class directly, avoiding the override that queues DisposeEvent.
            base.Dispose(true);
        }

        /// <summary>
        /// The first call, in Initial, also triggers setup, and this bind runs after it.
        /// </summary>
        public Task<CollectionPublisherStatus> BindAsync() =>
            QueueEvent(new BindEvent()).Task;

        public Task Close() => QueueEvent(new CloseEvent()).Task;

        /// <summary>
        /// Working counts as Ready for callers; Initial, UnBinding, Closed and Final all count as
        /// Unavailable.
        /// </summary>
        public ReplicatorState GetReplicatorState()
        {
            ReplicatorState state;

            if (State is Setup) state = ReplicatorState.Setup;
            else if (State is Ready || State is Working) state = ReplicatorState.Ready;
            else if (State is Failed) state = ReplicatorState.Failed;
            else state = ReplicatorState.Unavailable;

            return state;
        }

        /// <summary>
        /// Blocks the caller; a failed push surfaces as the Wait's AggregateException.
        /// </summary>
        public void    Push() => PushAsync().Wait();
        public Task<ReplicationResult> PushAsync() => QueueEvent(new PushEvent()).Task;

        public void    Pull() => PullAsync().Wait();
        public Task<ReplicationResult> PullAsync() => QueueEvent(new PullEvent()).Task;

        public Task<CollectionPublisherStatus> SetupAsync() => QueueEvent(new SetupEvent()).Task;
        
        public Task SetManifest(IPublicationManifest manifest)
        {
            return QueueEvent(new ManifestEvent(manifest)).Task;
        }

        public Task<CollectionPublisherStatus> UnBindAsync()
        {
            return QueueEvent(new UnBindEvent()).Task;
        }

        /// <summary>
        /// Queues DisposeEvent and blocks until the dispose waiter is released in Final, or at once
        /// if the event is not kept waiting.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            EnsureNotProcessing();

            if (!WasDisposed) QueueEvent(new DisposeEvent()).Wait();
        }

        /// <summary>
        /// True once at least one key set has been registered.
        /// </summary>
        bool IReplicatorContext.IsCPKAvailable
        {
            get { lock (_pkmap) return 0 < _pkmap.Count; }
        }

        /// <summary>
        /// Keys with an existing identifier replace the stored entry, so registering the same set
        /// twice changes nothing.
        /// </summary>
        void IReplicatorContext.RegisterCPK(DORLERIA.Security.Data.CollectionProtectionKeySet keyset)
        {
            lock (_pkmap)
            {
                foreach (var cpk in keyset.CPKs)
                {
                    Trace(Verbose, "M4707-18: CPK (" +cpk.KeyIdentifier.To20String() + ") registered.");
                    _pkmap[cpk.KeyIdentifier] = cpk;
                }
                
                // With keys published at T1 and T2, T2 > T1, the key from T2 becomes the default.
                _newestcpk = _pkmap.Values.OrderByDescending(e=>e.PublicationTime).FirstOrDefault();
            }
        }

        /// <summary>
        /// A null id asks for the newest key; an unknown id returns null.
        /// </summary>
        ICollectionProtectionKey IReplicatorContext.LookupCPK(string keyid)
        {
            ICollectionProtectionKey cpk = null;
            
            lock (_pkmap)
            {
                if (keyid == null) cpk = _newestcpk;
                else _pkmap.TryGetValue(keyid, out cpk);
            }

            return cpk;
        }

        /// <summary>
        /// Runs on entering Setup; every outcome, success or failure, is reported through one
        /// CompleteEvent.
        /// </summary>
        private async void SetupWork()
        {
            Exception error = null;
            ReplicationBindResult bindresult;

            try
            {
                Trace(Verbose, "M4370-04: DORLERIA replication BIND collection " +
                                            CollectionKey.To20String() + " --> " + Repository.Location + " ...",
                    new {CollectionURI, CollectionKey = CollectionKey.ToBase32(), Repository = Repository.Location, AllowCreate}.ToDebugString());

                // The bind may create the remote collection only when AllowCreate was set before
                // setup started.
                bindresult = await new ReplicationBindTask(this).WithAllowCreate(AllowCreate).Start();

                InstallManifest(bindresult.Manifest);
                PublisherStatus = QueryPublisherStatus();

                if (!DORLERIAConfiguration.DisableNotificationsGlobally)
                {
                    // Started without awaiting, so setup does not wait for the notification
                    // listener and its failure cannot fail setup.
                    _ = Task.Factory.StartNew(InstallNotifications);
                }

                Trace(Verbose, "M4370-04: DORLERIA replication BIND completed " + CollectionKey.To20String() + ":", PublisherStatus.ToDebugString());
                BindResult = bindresult;
            }
            catch (Exception ex)
            {
                error = ex.PruneToSignificant();
                Warning(ShowWarnings, "W4371-03: DORLERIA replicator BIND failed: " + error.Message, error);
            }

            // Sent after the catch, so ProcessComplete always sees the outcome.
            QueueEvent(new CompleteEvent(error));
        }

        /// <summary>
        /// Registers OnRepositoryNotification under the collection key; failures are only logged as
        /// warnings, and changes are then picked up only by explicit pulls.
        /// </summary>
        private async void InstallNotifications()
        {
            INotificationService notify;

            try
            {
                Trace(Verbose, "W4553-06: DORLERIA replicator install notification listener ...",
                    new {CollectionKey, Repository = Repository.Location}.ToDebugString());

                notify = await Repository.GetProperty<INotificationService>(Security);

                await notify.RegisterListener(CollectionKey, OnRepositoryNotification);
            }
            catch (Exception ex)
            {
                Warning(true, "W4554-04: replicator notification installation failed: "
                    + ex.Message, ex);
            }
        }

        /// <summary>
        /// Serializes the bound manifest and stores it in the local replication record for this
        /// collection and repository.
        /// </summary>
        private void InstallManifest(CollectionManifestPublication manifest)
        {
            var serializer = Serializer;
            var content = serializer.SerializeToArray(manifest);

            using (DbCommandContext db = new DbCommandContext(IO.GetConnection(), true))
            {
                DORLERIAReplicationDA.SetupReplication(db, CollectionURI, 
                    Repository.Location, content, false);
            }

            Trace(ShowManifest, "M4270-17: DORLERIA replicator manifest installed:", manifest.ToDebugString());
        }

        /// <summary>
        /// Reads the stored replication record for this collection and repository, takes the first
        /// publication entry and stamps it with the current replicator state; a missing record or
        /// publication throws.
        /// </summary>
        private CollectionPublisherStatus QueryPublisherStatus(DbCommandContext db)
        {
            var status = DORLERIAReplicationDA.QueryReplicationStatus(db, CollectionURI, Repository.Location).FirstOrDefault();
            Check(status != null, "E4271-08: DORLERIA replicator record was not found.");
            
            var publication = status.Publications.FirstOrDefault();
            Check(publication != null, "E4271-09: DORLERIA replicator publication was not found.");
            
            // During SetupWork the state stamped here is Setup.
            publication.State = GetReplicatorState();
            return publication;
        }

        /// <summary>
        /// Opens its own connection for callers that have none.
        /// </summary>
        private CollectionPublisherStatus QueryPublisherStatus()
        {
            using var db = new DbCommandContext(IO.GetConnection(), true);
            return QueryPublisherStatus(db);
        }

        /// <summary>
        /// Reads from the database the streams waiting to be sent and resolves each one's source
        /// string into a locator in this repository.
        /// </summary>
        private StreamReplicationStatus[] PushReadPending()
        {
            StreamReplicationStatus[] statuses;

            using (DbCommandContext db = new DbCommandContext(IO.GetConnection(), true))
            {
                statuses = DORLERIAReplicationDA.Pull(db, CollectionURI, Repository.Location, UseAggregation).ToArray();
            }

            foreach (StreamReplicationStatus status in statuses)
            {
                status.Locator = LocatorFormatter.FromSourceString(status.Source, Repository);
            }

            return statuses;
        }

        /// <summary>
        /// Stores the per-upload results of one push round.
        /// </summary>
        private void ReportReplicationResult(ReplicationResult rr)
        {
            using DbCommandContext db = new DbCommandContext(IO.GetConnection(), true);
            DORLERIAReplicationDA.ReportResult(db, rr);
        }

        /// <summary>
        /// Callers pass only the time they know: push gives rtslast, pull gives atlast, and the
        /// other stays default.
        /// </summary>
        private void ReportPublisher(DateTime rtslast = default, DateTime atlast = default)
        {
            using DbCommandContext db = new DbCommandContext(IO.GetConnection(), true);
            DORLERIAReplicationDA.ReportReplicationStatus(db,
                CollectionURI, Repository.Location, rtslast, atlast, null);
        }

        /************************************************************
         *  S T A T U S   I N Q U I R E
         */
        private void StatusInquire(SetupEvent e)
        {
            // Completes at once through the normal CompleteEvent path, so the machine returns to
            // Ready.
            e.Result = PublisherStatus;
            ActionComplete(null);
        }

        /************************************************************
         *  P U L L   T R I G G E R
         */
        private async void PullWork()
        {
            // Runs on entering Working for a pull; pulls in rounds until the repository returns no
            // publications.
            Exception error = null;
            bool loop = true;

            var perfe = new PerformanceEvent(new[] { "DORLERIA.Replicator.PULL" });
            ReplicationResult rr;
            CollectionPublisherStatus ps;

            try
            {
                do
                {
                    // Each round reads the status again from the database and does not keep the
                    // last time locally.
                    ps = QueryPublisherStatus();
                    rr = await new ReplicationPullTask(this, ps.LastReceivedAT).Start();

                    // Example: rounds of 3, 2 and 0 publications report atlast after each of the
                    // first two rounds and stop on the third; NumberOfEvents counts rounds, so it
                    // ends at 2.
                    if (0 < rr.Publications.Count)
                    {
                        var lastats = rr.Publications.Last().PublicationTime;
                        PullApply(rr);
                        ReportPublisher(atlast: lastats);
                        perfe.NumberOfEvents++;
                    }
                    else
                    {
                        loop = false;
                    }
                }
                while(loop);
            }
            catch(Exception ex)
            {
                perfe.AddEventKey("DORLERIA.Replicator.PULL.Error");
                perfe.AddEventKey("DORLERIA.Replicator.PULL." + ex.GetType().Name);
                error = ex.PreserveStackTrace();
            }
            finally
            {
                perfe.Dispose();
            }

            // Sent after the finally block, so the performance event is closed before the machine
            // moves on.
            QueueEvent(new CompleteEvent(error));
        }

        /// <summary>
        /// Writes each pulled change set that the local database does not know yet, so a
        /// publication received again is skipped.
        /// </summary>
        private void PullApply(ReplicationResult pullresult)
        {
            var npub = 0;
            var ok = 0;

            foreach (var publication in pullresult.Publications)
            {
                npub++;

                // The key is computed from URI, author, change-set time and identifier, so the
                // same change set gets the same key on every pull.
                var csk = DORLERIADatabaseComputations.ComputeChangeSetKey(
                    CollectionURI, publication.Author,
                    publication.ChangeSetTime, publication.ChangeSetIdentifier);

                ChangeSetStatus csi;
                using (DbCommandContext db = new DbCommandContext(IO.GetConnection(), true))
                {
                    csi = DORLERIAReplicationDA.GetChangeSetStatus(db, CollectionURI, csk);
                }

                // A null status means the change set is not stored locally yet; a known one is
                // counted as received but not applied.
                if (csi == null)
                {
                    Trace(false, "U4278-11: DORLERIA replication PULL change-set " + csk.To20String() + " ...");
                    
                    var options = new WriteOptions() { Origin = Repository };
                    ChangeSet cset = PublicationLoader.LoadPublicationChangeSet(publication, Repository);
                    cset = IO.Write(cset, options);
                    Trace(ShowChangeSets, "M4278-12: DORLERIA replication PULL change-set inserted:", cset.ToDebugString());
                    
                    ok++;
                }
            }

            // Example: 5 received with 2 already stored logs "5 change-set(s) of which 3 were
            // applied".
            Trace(Verbose, "M4400-01: DORLERIA replication PULL received " + npub.ToString() + " change-set(s) " + 
                "of which " + ok.ToString() + " were applied.");
        }

        /************************************************************
         *  P U S H   T R I G G E R
         */
        private async void PushWork()
        {
            // Runs on entering Working for a push, including the final push of a close.
            Exception error = null;
            var perfe = new PerformanceEvent(new[] { "DORLERIA.Replicator.PUSH" });
            perfe.NumberOfEvents = 0;

           ReplicationResult rr;
            StreamReplicationStatus[] srlist;

            try
            {
                // Aggregation, when enabled, runs once before sending, not in every round.
                if (UseAggregation)
                {
                    Trace(ShowAggregation, LogSeverity.Information,
                        "R4930-12: DORLERIA replication AGGREGATE ...");

                    DORLERIA4925ChangeSetAggregator cm = new DORLERIA4925ChangeSetAggregator(IO, RepositoryManager.Instance.LocalStreamCache);
                    cm.AggregateCollection(CollectionURI);
                }
                else
                {
                    Trace(ShowAggregation, LogSeverity.Information,
                        "M5015-03: DORLERIA replication PUSH aggregation not enabled.");
                }

                // Pushes in rounds and stops only when the pending read comes back empty.
                for(;;)
                {
                    srlist = PushReadPending();
                    if (srlist.Length == 0) break;

                    rr = await new ReplicationPushTask(this, srlist).Start();

                    if (0 < rr.UploadsMissingLSR?.Count)
                    {
                        Trace(true,LogSeverity.Warning, "Q5015-09: TODO: mark LSR-missing streams.");
                    }
                    
                    // A round with no upload results does not write a report.
                    if (rr.UploadResults != null) 
                        ReportReplicationResult(rr);

                    // The publisher time is recorded only when the round reports a last RTS.
                    if (rr.LastRTS != default(DateTime))
                    {
                        ReportPublisher(rr.LastRTS);

                        Trace(Verbose, "M4400-02: DORLERIA replication PUSH sent " + rr.NumberOfStreams.ToString() +
                            " stream(s) and attached " + rr.NumberOfAttachments.ToString() + " publication(s).");
                    }

                    // Example: a round of 4 streams and 2 attachments adds 6.
                    perfe.NumberOfEvents += rr.NumberOfStreams +  rr.NumberOfAttachments;
                }
            }
            catch(Exception ex)
            {
                error = ex.PruneToSignificant();
            }
            finally
            {
                perfe.Dispose();
            }

            QueueEvent(new CompleteEvent(error));
        }

        /************************************************************
         *  U N B I N D   T R I G G E R
         */
        private void UnBindWork(UnBindEvent trigger, bool isaction)
        {
            Exception error = new NotImplementedException("R5175-20: TODO: @UnBindWork");

            // Queues the outcome for ProcessComplete, which moves UnBinding to Closed.
            QueueEvent(new CompleteEvent(error));
            // From Failed there is no Working state to complete the trigger, so it is finished
            // here; as a Working action, ProcessComplete finishes it.
            if (!isaction) trigger.Complete(error);
        }

        /************************************************************
         *  R E P O S I T O R Y   N O T I F I C A T I O N
         */
        private void OnRepositoryNotification(object sender, NotificationEventArgs e)
        {
            bool notify = false;

            // Called on a notification thread; the lock makes only one caller per batch set the
            // flag and queue NotifyEvent.
            lock (_syncroot)
            {
                _lastrnotify = UniqueTimeSource.GetUniqueTime();

                // Later notifications in the same batch only update the time until
                // ApplyNotification clears the flag.
                if (!_notifypending)
                {
                    _notifypending = true;
                    notify = true;
                }
            }

            if (notify) QueueEvent(new NotifyEvent());
        }

        /// <summary>
        /// Runs on the event thread from Ready; it clears the flag before queueing, so
        /// notifications that arrive during the pull start a new batch.
        /// </summary>
        private void ApplyNotification()
        {
            if (_notifypending)
            {
                _notifypending = false;
                QueueEvent(new PullEvent());
            }
        }
        
        /************************************************************
         *  A C T I O N   T R I G G E R
         */
        private void ActionStart(IActionEvent e)
        {
            // Runs on entering Working; each branch ends by queueing exactly one CompleteEvent,
            // and a synchronous throw reaches the catch, which queues it.
            var code = e.Action;

            try
            {
                Trace(ShowActions, "M4297-01: DORLERIA replication " +
                    code.ToString().ToUpper() + " start ...");

                switch (e)
                {
                    // If the bind task faults, BindCompleted throws when it reads task.Result, and
                    // the second continuation passes that fault on as task.Exception.
                    case BindEvent    binde:   new ReplicationBindTask(this).Start().
                                                ContinueWith(t => BindCompleted(t, binde)).
                                                ContinueWith(ActionComplete); break;

                    // The write check comes first, so a read-only repository fails the push before
                    // any aggregation or upload.
                    case PushEvent    pushe:   EnsureRepositoryWriteAccess(); PushWork(); break;
                    case PullEvent    pulle:   PullWork(); break;
                    case SetupEvent   statse:  StatusInquire(statse); break;
                    case UnBindEvent  unbinde: UnBindWork(unbinde, true); break;
                    default: throw new ArgumentException(
                        "E4271-05: DORLERIA replication action code " + code.ToString() + " was not supported.");
                }
            }
            catch (Exception ex)
            {
                // An exception here takes the normal completion path, so the action ends in
                // Failed.
                ActionComplete(ex);
            }
        }

        /// <summary>
        /// Throws when setup did not record a writable bind; a null BindResult counts as read-only.
        /// </summary>
        private void EnsureRepositoryWriteAccess()
        {
            if (!(BindResult?.IsWritable ?? false))
            {
                throw new RepositoryAccessException("E5175-19: repository " + 
                    Repository.Location.Quote() + " is read-only.");
            }
        }

        /************************************************************
         *  A C T I O N   C O M P L E T I O N
         */
        private Data.CollectionManifestPublication BindCompleted(
            Task<ReplicationBindResult> task, BindEvent bind)
        {
            // Refreshes the cached status so later status inquiries see the result of this bind.
            PublisherStatus = QueryPublisherStatus();
            bind.Result = PublisherStatus;
            return task.Result.Manifest;
        }

        /// <summary>
        /// All work reports through the event queue, so state changes happen only on the event
        /// thread.
        /// </summary>
        private void ActionComplete(Exception ex)
        {
            QueueEvent(new CompleteEvent(ex));
        }

        /// <summary>
        /// Passes task.Exception, an AggregateException or null, as the completion error.
        /// </summary>
        private void ActionComplete<T>(Task<T> task)
        {
            ActionComplete(task.Exception);
        }
    }
}
