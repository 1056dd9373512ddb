/*
 * Drives a collection entry through its mount lifecycle as an event-driven state machine. An
 * acquire request moves Initial or Failed to Mounting, a worker task builds the projector through
 * ValidateProjector, and queued events then step the state to RawMounted, Synchronizing and Ready.
 * Callers that want only a mounted projector wait in one queue and callers that want a
 * synchronized one wait in another. Entering RawMounted, Ready, Failed or Disposing re-assesses
 * both queues and releases them with the current projector or with an error. Mounting,
 * synchronizing, unmounting and waiter completion run on worker tasks that report back by queuing
 * events.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using DORLERIA.Changes;
using DORLERIA.Collections.Data;
using DORLERIA.FileSystems;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Security;

namespace DORLERIA.Collections.Abstract
{
    abstract class CollectionProjectorEntry : CollectionEntry
    {
        private readonly Lazy<IFileSystemProjector> _fs;
        private Lazy<IPublicationManifest> _manifest;
        private Lazy<global::Security.Context.ISecurityContext> _author;
        private readonly WaitableEventQueue<AcquireEvent> _acquisitionwaiters;
        private readonly WaitableEventQueue<AcquireEvent> _readywaiters;
        /// <summary>
        /// Parameters may be changed only while the lazy _fs has not yet produced its projector.
        /// </summary>
        protected override bool CanModifyParameters => !_fs.IsValueCreated;
        protected IFileSystemProjector CurrentProjector => (State as Mounted)?.FS;
        /// <summary>
        /// Goes through AcquireProjector without synchronization, so reading FS may block until
        /// mounting finishes or fails, and the projector returned may not be synchronized yet.
        /// </summary>
        public override IFileSystemProjector FS => AcquireProjector();
        /// <summary>
        /// Looks the manifest up in the parent's manifest cache by presentation path and blocks on
        /// that lookup; a null cache entry gives a null manifest.
        /// </summary>
        public override IPublicationManifest Manifest =>
            Collections.ManifestCache.GetEntry(PresentationPath).Result?.Manifest;
        protected abstract IFileSystemProjector ValidateProjector();
        protected CollectionProjectorEntry(ICollectionPresenter parent, string uri)
            : base(parent, uri)
        {
            // The lazy projector calls the same ValidateProjector that ProjectorMount calls
            // directly.
            _fs = new Lazy<IFileSystemProjector>(ValidateProjector);
            _acquisitionwaiters = new WaitableEventQueue<AcquireEvent>();
            _readywaiters = new WaitableEventQueue<AcquireEvent>();
            // Resets the lazy manifest and author so each is recomputed on its next use.
            InvalidateManifest();
            // Binds the four event types that drive this class's own transitions.
            AddHandler<AcquireEvent>(ProcessAcquire);
            AddHandler<MountCompletedEvent>(ProcessMountCompleted);
            AddHandler<SynchronizationStartEvent>(ProcessSynchronizationStart);
            AddHandler<SynchronizationCompletedEvent>(ProcessSynchronizationCompleted);
        }
        void InvalidateManifest()
        {
            _manifest = new Lazy<IPublicationManifest>(ValidateManifest);
            _author = new Lazy<global::Security.Context.ISecurityContext>(ValidateAuthor);
        }
        /// <summary>
        /// Opens manifest.xml through FS, which may first trigger a mount. Any failure, including a
        /// failed mount, is logged as warning M4424-10 and yields null, and the stream is disposed
        /// in every case.
        /// </summary>
        IPublicationManifest ValidateManifest()
        {
            Stream s = null;
            IPublicationManifest m = null;
            try
            {
                s = FS.OpenFile(@"manifest.xml", FileMode.Open, FileAccess.Read);
                m = XmlManifestFactory.Read(s);
            }
            catch(Exception x)
            {
                m = null;
                Warning(ShowWarnings, $"M4424-10: collection {FileName.Quote()} manifest file unavailable [{x.GetType().Name}]:", x);
            }
            finally
            {
                s?.Dispose();
            }
            return m;
        }
        /// <summary>
        /// Resolves the manifest's author through the certificate manager service. The result is
        /// null when there is no manifest, no author, or no such service.
        /// </summary>
        global::Security.Context.ISecurityContext ValidateAuthor()
        {
            string author;
            global::Security.Context.ISecurityContext context = null;

            if ((Manifest != null) && ((author = Manifest.Author) != null) &&
                (Collections.TryGetService<ICertificateManager>() is var cm) && (cm != null))
                context = cm.LookupContext(author);
            return context;
        }
        protected override CollectionMountStatus GetMountStatus()
        {
            var s = base.GetMountStatus();

            // IsReplicated is set only when a replication interface is present; otherwise the base
            // status is returned unchanged.
            if (Replication is var replication && (replication != null))
            {
                var rs = replication.GetReplicationStatus();
                s.IsReplicated = true;
            }
            return s;
        }
        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);
            if (snew is Mounting)
            {
                Trace(Verbose, $"M4377-02: mounting {FileName.Quote()} => {CollectionURI.Quote()} ...",
                    new
                    {
                        CollectionURI,
                        UserName = Parameters.Security?.UserName,
                        Parameters.ConnectionString,
                        Parameters.ContainerFile,
                        Parameters.MountPath
                    }.ToDebugString());
                // Mounting runs on a worker task so the state machine is not held while the
                // projector is validated. The task reports back with MountCompletedEvent or
                // ErrorEvent.
                Task.Factory.StartNew(ProjectorMount);
            }
            else if (snew is RawMounted)
            {
                ProjectorAssessment();
            }
            else if (snew is Synchronizing sync)
            {
                // Maps the synchronization task's outcome to an event: success leads to Ready
                // through ProcessSynchronizationCompleted, and a fault queues an ErrorEvent
                // carrying the task's exception.
                void ProjectorSyncCompleted(Task t)
                {
                    if (t.Exception == null)
                        QueueEvent(new SynchronizationCompletedEvent());
                    else
                        QueueEvent(new ErrorEvent(t.Exception));
                }
                ProjectorSynchronize(sync).ContinueWith(ProjectorSyncCompleted);
            }
            else if (snew is Ready)
            {
                ProjectorAssessment();
            }
            else if (snew is Failed err)
            {
                ProjectorAssessment(err.Error);
            }
            else if (snew is Disposing d)
            {
                // Every waiter still queued is failed with ObjectDisposedException before
                // unmounting begins.
                ProjectorAssessment(new ObjectDisposedException($"E4377-04: collection entry disposed."));
                var s = d.Previous;
                // Only a previously mounted state has a projector to unmount; otherwise disposal
                // completes at once. The unmount runs on a worker task, and DisposeCompletedEvent
                // is queued when that task ends, whether or not it threw.
                if (s is Mounted m)
                {
                    void ProjectorDismounted() => ProjectorUnMount(m.FS);
                    CollectionEntry.DisposeCompletedEvent Complete(Task t) =>
                        QueueEvent(new DisposeCompletedEvent());
                    Task.Factory.StartNew(ProjectorDismounted).ContinueWith(Complete);
                }
                else
                    QueueEvent(new DisposeCompletedEvent());
            }
        }
        /// <summary>
        /// Left empty; disposal work is done when OnEnterState sees the Disposing state.
        /// </summary>
        protected override void OnEnterDisposing()
        {
        }
        /// <summary>
        /// Releases the waiters that the current state can satisfy. With an error, both queues are
        /// released with that error; otherwise acquisition waiters are released once the state is a
        /// Mounted one, and ready waiters once it is Ready. Example: a synchronized acquire arrives
        /// in Initial and waits in _readywaiters. On RawMounted it is not released, but the check
        /// below queues SynchronizationStartEvent, and on Ready it receives the projector.
        /// </summary>
        void ProjectorAssessment(Exception error = null)
        {
            bool mounted, accessible;

            if (error != null)
                mounted = accessible = true;
            else
            {
                mounted = State is Mounted;
                accessible = State is Ready;
            }
            if (mounted)
                DeferQueueCompletion(_acquisitionwaiters.Detach(), error);
            if (accessible)
                DeferQueueCompletion(_readywaiters.Detach(), error);
            // Ready waiters that arrived during Mounting start synchronization here, because
            // ProcessAcquire starts it only for the first waiter arriving in RawMounted.
            if ((State is RawMounted) && (0 < _readywaiters.Count))
                QueueEvent(new SynchronizationStartEvent());
        }
        /// <summary>
        /// Detach removes the waiters from the queue on the processing thread; they are then
        /// completed on a worker task.
        /// </summary>
        void DeferQueueCompletion(WaitableEventQueue<AcquireEvent> queue, Exception error)
        {
            // The projector is captured now, from the state just entered, so every waiter in this
            // batch gets the same value even if the state changes before the task runs.
            IFileSystemProjector FS = CurrentProjector;

            void CompleteAcquisition() =>
                queue.Complete(error, (e) => AcquirePost(e, FS));
            Task.Factory.StartNew(CompleteAcquisition);
        }
        /// <summary>
        /// Sets the waiter's result; any failure here is logged as warning R4377-27 and swallowed.
        /// </summary>
        void AcquirePost(AcquireEvent e, IFileSystemProjector projector)
        {
            try
            {
                Check(e != null);
                e.Result = projector;
            }
            catch (Exception x)
            {
                Warning(true, $"R4377-27: @AcquirePost error:", x);
            }
        }
        /// <summary>
        /// Handles an acquire request on the processing thread. Initial and Failed first restart
        /// mounting. An unsynchronized request needs a mounted projector and a synchronized one
        /// needs Ready. Requests that cannot be answered yet are queued, those that can be answered
        /// get the projector at once, and any other state raises InvalidOperationException.
        /// </summary>
        void ProcessAcquire(AcquireEvent e)
        {
            var queued = false;
            Exception error = null;
            try
            {
                if (State is StatefulObject.Initial)
                    SetState(new Mounting());
                else if (State is Failed)
                    SetState(new Mounting());
                if (!e.Synchronize)
                {
                    if (State is Mounting)
                        queued = _acquisitionwaiters.Enqueue(e);
                    else if (State is Mounted mounted)
                        e.Result = mounted.FS;
                    else
                        throw new InvalidOperationException($"E4377-01: acquire not allowed in state [{State}].");
                }
                else
                {
                    if (State is Mounting)
                        queued = _readywaiters.Enqueue(e);
                    else if (State is RawMounted raw)
                    {
                        queued = _readywaiters.Enqueue(e);
                        // Only the first waiter in RawMounted starts synchronization; later
                        // waiters join that same run.
                        if (1 == _readywaiters.Count)
                            QueueEvent(new SynchronizationStartEvent());
                    }
                    else if (State is Synchronizing)
                        queued = _readywaiters.Enqueue(e);
                    else if (State is Ready ready)
                        e.Result = ready.FS;
                    else
                        throw new InvalidOperationException($"E4377-07: acquire not allowed in state [{State}].");
                }
            }
            catch (Exception x)
            {
                error = x;
            }
            // Requests answered directly or rejected are completed here, with the caught error or
            // none. Queued requests are completed later by ProjectorAssessment.
            if (!queued)
                e.Complete(error);
        }
        /// <summary>
        /// Mount results are accepted only in Mounting, and in any other state the event is
        /// reported as unhandled. The two synchronization handlers below follow the same rule for
        /// their own states.
        /// </summary>
        void ProcessMountCompleted(MountCompletedEvent e)
        {
            if (State is Mounting)
                SetState(new RawMounted(e.Projector));
            else
                ReportUnhandledEvent(e);
        }
        void ProcessSynchronizationStart(SynchronizationStartEvent e)
        {
            if (State is RawMounted raw)
                SetState(new Synchronizing(raw));
            else
                ReportUnhandledEvent(e);
        }
        void ProcessSynchronizationCompleted(SynchronizationCompletedEvent e)
        {
            if (State is Synchronizing sync)
                SetState(new Ready(sync));
            else
                ReportUnhandledEvent(e);
        }
        /// <summary>
        /// Returns the current projector without queuing when one is mounted; otherwise it queues
        /// an AcquireEvent and blocks on its result.
        /// </summary>
        IFileSystemProjector AcquireProjector(bool synchronize = false)
        {
            // Asserts that it is not called during event processing, since it then blocks on an
            // event result that the processing sets.
            Check(!IsProcessing);
            IFileSystemProjector fs = CurrentProjector;

            if (fs == null)
                fs = QueueEvent(new AcquireEvent(synchronize)).Result;
            return fs;
        }
        /// <summary>
        /// Runs on a worker task and never changes state directly; it reports success or failure by
        /// queuing an event.
        /// </summary>
        void ProjectorMount()
        {
            try
            {
                IFileSystemProjector projector = ValidateProjector();

                Trace(ShowValidation, $"M4377-08: using projector [{projector}].");
                QueueEvent(new MountCompletedEvent(projector));
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }
        /// <summary>
        /// Synchronizes only projectors that also implement IFileSystemReplication, passing the
        /// configured repositories and the CreateIf flag as allowcreate. Other projectors complete
        /// at once, so Synchronizing goes straight on to Ready.
        /// </summary>
        private async Task ProjectorSynchronize(Synchronizing sync)
        {
            IFileSystemProjector PROJECTOR = sync.FS;
            IFileSystemReplication replication = PROJECTOR as IFileSystemReplication;

            if (replication != null)
            {
                Trace(Verbose, $"M4376-05: replication supported, synchronize " +
                    $"{(Parameters.Repositories is var rl && (rl != null) ? rl.Count + " repositories" : " with no repositories")} ...", Parameters.ToDebugString());
                await replication.SynchronizeAsync(Parameters.Repositories, Parameters.CreateIf);
            }
        }
        /// <summary>
        /// Unmounts only replicating projectors. Errors are logged as warning W4377-11 and
        /// swallowed, so disposal still completes.
        /// </summary>
        void ProjectorUnMount(IFileSystemProjector fs)
        {
            try
            {
                Check(!IsProcessing);
                if (fs is IFileSystemReplication replication)
                {
                    Trace(Verbose, $"M4377-10: replication unmount ...");
                    replication.UnMount();
                }
            }
            catch(Exception x)
            {
                Warning(true, $"W4377-11: collection unmount error ignored:", x);
            }
        }
        /// <summary>
        /// Events without payload, used only to step RawMounted to Synchronizing and Synchronizing
        /// to Ready.
        /// </summary>
        class SynchronizationStartEvent : StatefulObject.EventBase
        {
            public SynchronizationStartEvent()
            {
            }
        }
        class SynchronizationCompletedEvent : StatefulObject.EventBase
        {
            public SynchronizationCompletedEvent()
            {
            }
        }
    }
}
