/*
 * Base for a mounted collection that runs as an event-driven state machine. Public calls such as
 * AcquireAsync, UnMount and DisposeAsync queue events and hand back the events' tasks, and
 * registered handlers move the object between the nested states. Mount parameters may be swapped
 * in through WithParameters while they may still be modified, but the presentation path and the
 * security context are each read from Parameters only once, lazily, on first use. Disposal runs
 * from a DisposeEvent to the Disposing state, then through a queued DisposeCompletedEvent to
 * Final, where waiting dispose tasks are released and the base object is disposed. Derived entries
 * add their own AcquireEvent handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using DORLERIA.Changes;
using DORLERIA.Collections.Data;
using DORLERIA.Diagnostics;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Replication;

namespace DORLERIA.Collections.Abstract
{
    abstract class CollectionEntry : StatefulObject, ICollectionManagerEntry, Interfaces.ICollectionHost
    {
        /// <summary>
        /// Cached on the first read of PresentationPath, so a WithParameters call after that no
        /// longer changes the path.
        /// </summary>
        readonly Lazy<string[]> _filename;
        /// <summary>
        /// Like _filename, this is filled from Parameters.Security on first read and is not
        /// refreshed afterwards.
        /// </summary>
        readonly Lazy<global::Security.Context.ISecurityContext> _security;
        /// <summary>
        /// Holds the dispose events that arrive before Final; they are completed together when
        /// Final is entered.
        /// </summary>
        readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
        readonly Uri _collectionuri;

        public abstract bool IsLocal { get; }

        public virtual global::Security.Context.ISecurityContext Author { get => null; }
        public CollectionCachingStatus CachingStatus { get; internal set; } 
        protected virtual bool CanModifyParameters { get => true; }
        public ICollectionPresenter Collections {get;} // i.e., the parent container.
        public string CollectionURI { get => _collectionuri.ToString(); }      
        public string FileName { get => this.PresentationPath.ToPath(); } // = the full presentation path.
        public virtual IFileSystemProjector FS { get => null; }
        public int ID { get; }
        public bool IsDefaultApplication { get => this.Parameters.IsDefaultApplication; }
        public bool IsDefaultDocument { get => this.Parameters.IsDefaultDocument; }
        public bool IsDeletePending { get => false; }
        public bool IsHidden { get => this.Parameters.IsHidden; }
        public bool IsInventory { get => "@" == this.FileName; }
        public bool IsReady { get => this.State is Ready; }
        public bool IsMounting { get => this.State is Mounted; }
        public bool IsPersistent { get => this.Parameters.IsPersistent; }
        public bool IsReplicationSupported { get => this.FS is IFileSystemReplication; }
        public virtual bool IsWritable { get => !this.Parameters.IsReadOnly; }
        public virtual IPublicationManifest Manifest { get => null; }
        public virtual IRepositoryLocator MasterRepository { get => null; }
        public CollectionMountParameters Parameters { get; private set; }
        public string[] PresentationPath { get => _filename.Value; }
        public IFileSystemReplication Replication { get => this.FS as IFileSystemReplication; }
        public global::Security.Context.ISecurityContext Security { get => _security.Value; }
        public CollectionMountStatus Status { get => this.GetMountStatus(); }
        public Uri URI { get => _collectionuri; }
        public virtual bool UseAggregation { get => !this.Parameters.DisableAggregation; }
        /// <summary>
        /// Falls back to "anonymous" when there is no security context or when its user name is
        /// null.
        /// </summary>
        public string UserName { get => this.Security?.UserName ?? "anonymous"; }

        public CollectionEntry(ICollectionPresenter parent, string uri)
        {
            this.ID = ObjectIDFactory.Allocate();
            this.Collections = parent ?? throw new ArgumentNullException(nameof(parent));
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _collectionuri))
                throw new ArgumentException("E4337-05: collection-uri was not accepted.");
            this.Parameters = new CollectionMountParameters();

            // Neither value is evaluated here, so parameters set later through WithParameters
            // still count until the first read.
            _filename = new Lazy<string[]>(ValidateFileName);
            _security = new Lazy<global::Security.Context.ISecurityContext>(ValidateSecurityContext);
            _disposewaiters = new WaitableEventQueue<DisposeEvent>();

            this.AddHandler<ErrorEvent>(ProcessError);
            this.AddHandler<DisposeEvent>(ProcessDispose);
            this.AddHandler<DisposeCompletedEvent>(ProcessDisposeComplete);
        }

        public override string ToString() => this.GetType().Name + "(" + ID + ")";

        protected override bool ShowEvents { get => ClassTrace.IsTraceEnabled(typeof(DORLERIACollectionEntryEventsTraceFlag)); }
        protected virtual bool Verbose { get => ShowValidation; }
        protected override bool ShowState { get => ShowValidation; }
        protected bool ShowWarnings { get => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceWarningsTraceFlag)); }
        protected virtual bool ShowValidation { get => ClassTrace.IsTraceEnabled(this.GetType()); }
    
        protected void Check(bool condition, string message = null) { if (!condition) throw new ApplicationException(message ?? "M4377-07: collection-entry check."); }

        /// <summary>
        /// Uses MountPath when it is non-empty, otherwise the hash-based default. It applies
        /// string.Normalize (Unicode form C), so equal names written with different code-point
        /// sequences give the same segments. It then splits the result into path segments.
        /// </summary>
        private string[] ValidateFileName()
        {
            string path;
            if (!string.IsNullOrEmpty(this.Parameters.MountPath))
                path = this.Parameters.MountPath;
            else
                path = GetDefaultPresentationPath();
            path = path.Normalize();
            var result = PathBuilder.Parse(path).ToArray();
            this.Trace(ShowValidation, "M4339-16: using presentation-path " + result.ToRootedPath().Quote() + ".");
            return result;
        }

        private global::Security.Context.ISecurityContext ValidateSecurityContext()
        {
            var cx = this.Parameters.Security;
            if (cx != null)
                this.Trace(ShowValidation, "M4375-17: using security " + cx.UserName.Quote() + ".");
            else
                this.Trace(ShowValidation, "M4375-17: security disabled.");
            return cx;
        }

        /// <summary>
        /// Works on a clone, so the caller's parameter object is left unchanged. A missing security
        /// context is filled with the parent's default for this entry.
        /// </summary>
        private CollectionMountParameters PreValidateParameters(CollectionMountParameters p)
        {
            p = p.Clone();

            if (p.Security == null)
                p.Security = Collections.GetDefaultSecurityContext(this);
            
            return p;
        }

        /// <summary>
        /// A null argument leaves Parameters untouched and still returns this for chaining. When
        /// CanModifyParameters is false, a non-null argument throws instead.
        /// </summary>
        public CollectionEntry WithParameters(CollectionMountParameters parameters)
        {
            if (parameters != null)
                if (this.CanModifyParameters)
                    this.Parameters = this.PreValidateParameters(parameters);
                else
                    throw new InvalidOperationException("E4320-07: file-system was already mounted.");

            return this;
        }

        public Task<IFileSystemProjector> AcquireAsync(bool synchronize)
        {
            return QueueEvent(new AcquireEvent(synchronize)).Task;
        }

        public Task UnMount() => QueueEvent(new DisposeEvent()).Task;

        /// <summary>
        /// Derived from the SHA-256 digest of the collection URI, so the same URI gives the same
        /// default path.
        /// </summary>
        protected virtual string GetDefaultPresentationPath()
        {
            return DigestFormatter.To20String(CollectionURI.ToSHA256());
        }

        /// <summary>
        /// Built fresh on each Status read; reading it forces the lazy presentation path and
        /// security context to be evaluated.
        /// </summary>
        protected virtual CollectionMountStatus GetMountStatus()
        {
            var result = new CollectionMountStatus();

            result.CollectionURI = this.CollectionURI;
            result.CollectionKey = this.CollectionURI.ToSHA256();
            result.FileName = this.PresentationPath.ToRootedPath();
            result.IsApplication = this.IsDefaultApplication;
            result.HasManifest = this.Manifest != null;
            result.IsPersistent = this.IsPersistent;
            result.State = this.State.ToString();
            result.IsHidden = this.IsHidden;
            result.UserName = this.UserName;
            result.IsLocal = this.IsLocal;
            result.IsWritable = this.IsWritable;
            result.ID = this.ID;

            return result;
        }

        /// <summary>
        /// Returns an already-completed task when IsProcessing is true (after writing a warning) or
        /// when the state is already Disposing or Final. Otherwise it returns the task of a queued
        /// DisposeEvent, which completes once Final is reached.
        /// </summary>
        public Task DisposeAsync()
        {
            Task result = null;

            if (!this.IsProcessing)
            {
                if (!(this.State is Disposing || this.State is StatefulObject.Final))
                    result = QueueEvent(new DisposeEvent()).Task;
            }
            else
            {
                this.Warning(true, "M4525-09: dispose in processing ignored.");
            }

            result = result ?? Task.FromResult(0);
            return result;
        }

        /// <summary>
        /// Blocking counterpart of DisposeAsync: it waits on the queued DisposeEvent instead of
        /// returning its task, and it skips under the same conditions.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsProcessing)
            {
                if (!(this.State is Disposing || this.State is StatefulObject.Final))
                    QueueEvent(new DisposeEvent()).Wait();
            }
            else
            {
                this.Warning(true, "M4525-09: dispose in processing ignored.");
            }
        }

        /// <summary>
        /// Entering Disposing calls OnEnterDisposing. Entering Final releases every queued dispose
        /// waiter and only then disposes the base object.
        /// </summary>
        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);

            if (snew is Disposing)
                OnEnterDisposing();
            else if (snew is StatefulObject.Final)
            {
                _disposewaiters.Complete(null, null);
                base.Dispose(true);
            }
        }

        /// <summary>
        /// The default has no teardown and immediately queues the event that moves Disposing on to
        /// Final. In this class only that event leads from Disposing to Final, so overrides that
        /// release resources must still queue it.
        /// </summary>
        protected virtual void OnEnterDisposing()
        {
            QueueEvent(new DisposeCompletedEvent());
        }

        /// <summary>
        /// A second DisposeEvent during Disposing joins the waiter queue without restarting
        /// disposal. In Final, or when the queue does not take the event, the event is completed at
        /// once.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            bool queued = false;

            if (!(this.State is StatefulObject.Final))
            {
                queued = _disposewaiters.Enqueue(e);
                if (!(this.State is Disposing))
                    SetState(new Disposing(this.State));
            }

            if (!queued)
                e.Complete();
        }

        /// <summary>
        /// Outside Disposing the event is reported as unhandled, and the state stays as it is.
        /// </summary>
        private void ProcessDisposeComplete(DisposeCompletedEvent e)
        {
            if (this.State is Disposing)
                SetState(new StatefulObject.Final());
            else
                ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Any state other than Failed or Final, including Disposing, moves to Failed with the
        /// error. Later errors are reported as unhandled, so the first error is the one kept.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            if (!(this.State is Failed || this.State is StatefulObject.Final))
                SetState(new Failed(e.Error));
            else
                ReportUnhandledEvent(e);
        }

        /// <summary>
        /// Base for the states that hold a projector; the constructor rejects a null projector.
        /// </summary>
        protected abstract class Mounted : StateBase
        {
            public IFileSystemProjector FS { get; }

            public Mounted(IFileSystemProjector fs) { this.FS = fs ?? throw new ArgumentNullException(nameof(fs)); }
        }
        protected class Mounting : StateBase { }
        protected class RawMounted : Mounted { public RawMounted(IFileSystemProjector fs) : base(fs) { } }
        /// <summary>
        /// The constructor chain enforces the order RawMounted, Synchronizing, Ready, with each
        /// state passing its projector on to the next.
        /// </summary>
        protected class Synchronizing : Mounted { public Synchronizing(RawMounted previous) : base (previous.FS) { } }
        protected class Ready : Mounted { public Ready(Synchronizing previous) : base(previous.FS) { } }
        protected class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed(Exception error) { this.Error = error; }
        }
        protected class Disposing : StateBase
        {
            public StateBase Previous { get; }

            public Disposing(StateBase previous) { this.Previous = previous; }
        }

        /// <summary>
        /// Its task is the one AcquireAsync returns; Synchronize carries the flag passed to
        /// AcquireAsync.
        /// </summary>
        protected class AcquireEvent : WaitableEventTask<IFileSystemProjector>
        {
            public bool Synchronize { get; }

            public AcquireEvent(bool synchronize) { this.Synchronize = synchronize; }
            public override string ToString() => this.GetType().Name + "(" + this.Synchronize + ")";
        }
        protected class MountCompletedEvent : EventBase { public IFileSystemProjector Projector { get; } public MountCompletedEvent(IFileSystemProjector projector) { this.Projector = projector; } }
        protected class ErrorEvent : EventBase { public Exception Error { get; } public ErrorEvent(Exception error) { this.Error = error; } }
        protected class DisposeEvent : StatefulObject.WaitableEventTaskBase<int> { }
        protected class DisposeCompletedEvent : EventBase { }

    }
}
