/*
 * Exposes a mounted collection as a file system and manages its replication to repositories
 * through one event-driven state machine. Public calls queue events and mostly block until those
 * events complete; the handlers registered in the constructor move the object from Initial through
 * Mounting, Mounted and Disposing to Final, or to Failed on error. Mounting and unmounting run on
 * other threads and report back by queueing MountCompleteEvent, ErrorEvent or
 * DisposeCompletedEvent. Replicators are created lazily per repository locator and kept in a
 * locked dictionary that handlers, status queries and stream persistence share. Modified streams
 * are reported through a queue drained by a dedicated background thread, which persists their
 * content and writes a change set to the namespace.
 */
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Database;
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Replication;
using DORLERIA.Replication.Data;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Validation;
using Common;
using Common.Collections;
using Common.Data;
using Common.Stateful;
using Security.Context;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DORLERIA.FileSystems
{
	public class DORLERIA4260FileSystem : StatefulObject, IFileSystemProjector, IFileSystemReplication, IDynamicContentSource
	{
		/// <summary>
		/// Mount events whose completion is deferred; OnEnterState releases them on entering
		/// Mounted, or with the error on entering Failed.
		/// </summary>
		private readonly WaitableEventQueue<MountEvent> _mountwaiters;
		/// <summary>
		/// One replicator per repository locator; every read and write takes a lock on this
		/// dictionary, because the unmount thread and callers outside event processing touch it
		/// too.
		/// </summary>
		private readonly Dictionary<IRepositoryLocator, IReplicator> _replications;
		/// <summary>
		/// Dispose events waiting for the Final state; OnEnterState completes them when Final is
		/// entered.
		/// </summary>
		private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
		/// <summary>
		/// Pending stream reports; guarded by a lock on the queue itself, because
		/// ProcessReportStream enqueues while ReportWorker dequeues on its own thread.
		/// </summary>
		private readonly WaitableEventQueue<ReportStreamEvent> _reportqueue;
		/// <summary>
		/// Wakes ReportWorker; set when a report lands in an empty queue and again on entering
		/// Disposing so the worker can see _wasdisposed and exit.
		/// </summary>
		private readonly AutoResetEvent _reportsignal;
		/// <summary>
		/// Started lazily by the first ReportStreamEvent; as a background thread it does not keep
		/// the process alive.
		/// </summary>
		private readonly Thread _reportthread;
		private bool _changesetinserted = false;
		/// <summary>
		/// Set by Dispose before the DisposeEvent is queued, and read by ReportWorker on each
		/// wake-up to decide whether to stop.
		/// </summary>
		private bool _wasdisposed = false;

		public string ConnectionString
		{
			get;
			set;
		}

		public string CollectionName
		{
			get;
			set;
		}

		public string CollectionURI
		{
			get
			{
				return IO4260.URI;
			}
		}

		public IRepositoryLocator DefaultRepository
		{
			get;
			private set;
		}

		protected int ID
		{
			get;
		}

		public INamespaceIO IO
		{
			get
			{
				// The namespace exists only in the Mounted state; in Initial, Mounting, Disposing,
				// Failed or Final this throws rather than returning null.
				if((((State as Mounted)?.IO)) is not INamespace ns)
					throw new InvalidOperationException("E4260-05: namespace not available in state"
						+ " [" + (State as object)?.ToString() + "].");
				return ns;
			}
		}

		protected DORLERIA4260Namespace IO4260
		{
			get
			{
				// The cast holds because MountWork only ever completes a mount with a
				// DORLERIA4260Namespace.
				return (DORLERIA4260Namespace)IO;
			}
		}

		protected IRepositoryManager Manager
		{
			get
			{
				return RepositoryManager.Instance;
			}
		}

		public DORLERIA4260Options Options
		{
			get;
			set;
		}

		protected double ReplicationAggregationInterval
		{
			get
			{
				// Delay handed to Timers.SetTimeout before a push is queued after a change set is
				// inserted.
				return 1.0;
			}
		}

		private IReplicator[] Replicators
		{
			get
			{
				// Copied to an array under the lock, so callers can iterate while other threads
				// add or clear replicators.
				lock(_replications)
					return _replications.Values.ToArray();
			}
		}

		protected IRepositoryLocator Repository
		{
			get;
		}

		public RepositoryLocatorList RepositoryBindings
		{
			get
			{
				return GetRepositoryBindings();
			}
		}

		protected ISecurityContext Security
		{
			get;
		}

		protected TimerScheduler Timers
		{
			get
			{
				return TimerScheduler.Instance;
			}
		}

		public string URI
		{
			get
			{
				// Without a collection name the URI falls back to the object ID, for example
				// "dorleria:collection:17".
				return "dorleria:collection:" + (CollectionName?? ID.ToString());
			}
		}

		public bool UseAggregation
		{
			get;
		}

		protected IServiceProvider WSBUS
		{
			get;
		}

		public DORLERIA4260FileSystem(
			ISecurityContext security = null,
			IServiceProvider wsbus = null,
			bool useaggregation = false)
		{

			// The allocated ID identifies this instance in ToString and stands in for a missing
			// CollectionName in URI.
			ID = ObjectIDFactory.Allocate();
			_mountwaiters = new WaitableEventQueue<MountEvent>();
			_replications = new Dictionary<IRepositoryLocator, IReplicator>();
			_reportqueue = new WaitableEventQueue<ReportStreamEvent>();
			_disposewaiters = new WaitableEventQueue<DisposeEvent>();
			_reportsignal = new AutoResetEvent(false);
			_reportthread = new Thread(ReportWorker);
			_reportthread.IsBackground = true;
			// The "." locator is the local repository; IsLocalRepository tests the same location.
			Repository = Manager.GetRepositoryLocator(".");
			Security = security;
			WSBUS = wsbus;
			UseAggregation = useaggregation;

			// Every state transition and operation goes through these handlers, which the base
			// class runs as it processes the queued events.
			AddHandler<MountEvent>(ProcessMount);
			AddHandler<MountCompleteEvent>(ProcessMountComplete);
			AddHandler<RepositoryBindEvent>(ProcessRepositoryBind);
			AddHandler<ReplicationPushEvent>(ProcessReplicationPush);
			AddHandler<PushCompletedEvent>(ProcessPushCompleted);
			AddHandler<ReplicationPullEvent>(ProcessRepositoryPull);
			AddHandler<DisposeCompletedEvent>(ProcessDisposeCompleted);
			AddHandler<ChangeSetInsertedEvent>(ProcessChangeSetInserted);
			AddHandler<ManifestChangedEvent>(ProcessManifestChanged);
			AddHandler<ReportStreamEvent>(ProcessReportStream);
			AddHandler<RetransmitEvent>(ProcessRetransmit);
			AddHandler<DisposeEvent>(ProcessDispose);
			AddHandler<ErrorEvent>(ProcessError);
		}

		public override string ToString() => GetType().Name + "(" + ID.ToString() + ")";

		protected bool ShowVerbose
		{
			get
			{
				return(ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceVerboseTraceFlag)));
			}
		}

		protected bool ShowStreamIO
		{
			get
			{
				return(ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceIOTraceFlag)));
			}
		}

		protected bool ShowWarnings
		{
			get
			{
				return(ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceWarningsTraceFlag)));
			}
		}

		protected override bool ShowEvents
		{
			get
			{
				return(base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceEventsTraceFlag)));
			}
		}

		protected void TraceChangeSet(ChangeSet cset, string message)
		{
			// The trace is emitted unconditionally; callers decide whether to call it.
			Trace(true, message, cset.ToDebugString());
		}

		protected void Check(bool condition, string message = null)
		{
			if (!condition)
				throw new ApplicationException(message?? "M4262-11: file system check error.");
		}

		protected override void Dispose(bool disposing)
		{
			// Raised first so ReportWorker stops once it is woken during the Disposing state.
			_wasdisposed = true;
			// Dispose waits on the queued DisposeEvent, so it must not run from inside an event
			// handler.
			Check(!IsProcessing);
			QueueEvent(new DisposeEvent()).Wait();
		}

		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			if (snew is Mounting mounting)
			{

				// Mounting runs on the thread pool so the event handler returns; MountWork reports
				// its outcome by queueing MountCompleteEvent or ErrorEvent.
				Task.Factory.StartNew(() => MountWork(mounting));
			}
			else if (snew is Mounted)
			{

				_mountwaiters.Complete();
			}
			else if (snew is Failed failed)
			{

				_mountwaiters.Complete(failed.Error);
			}
			else if (snew is Disposing)
			{
				// Replicators are closed on their own thread; that thread ends by queueing
				// DisposeCompletedEvent, which moves the state to Final. Setting the signal wakes
				// ReportWorker so it can exit.
				new Thread(UnMountWork).Start();
				_reportsignal.Set();
			}
			else if (snew is Final)
			{
				_disposewaiters.Complete();
				// Base disposal runs only after every waiting dispose call has been released.
				base.Dispose(true);
			}
		}

		protected override void OnExitState(StateBase sold)
		{
			base.OnExitState(sold);
			if (sold is Mounted)
			{
				// Leaving Mounted drops any pending aggregated push that ProcessChangeSetInserted
				// scheduled.
				Timers.CancelTimeout(this);
			}
		}

		private void ProcessMount(MountEvent e)
		{

			// Enqueue's result tells whether the waiter queue now owns completion; if it does not,
			// the event is completed here, with the error if one was caught.
			bool async = false;
			Exception exception = null;
			try
			{
				// Only a fresh instance can mount; a second Mount call fails at once with
				// E4260-03.
				if (State is Initial)
				{
					SetState(new Mounting(e));
					async = _mountwaiters.Enqueue(e);
				}
				else
				{
					throw new InvalidOperationException("E4260-03: cannot mount in state"
					+ " [" + (State as object)?.ToString() + "].");
				}
			}
			catch (Exception error)
			{
				exception = error;
			}
			if (!async) e.Complete(exception);
		}

		private void ProcessMountComplete(MountCompleteEvent e)
		{
			// A MountCompleteEvent that arrives in any state other than Mounting is reported and
			// otherwise ignored.
			if (State is Mounting)
			{
				SetState(new Mounted(e));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Async void handler: the caller learns the result only through e.Status and the
		/// completion of e, which runs after the awaited replicator call finishes.
		/// </summary>
		private async void ProcessRepositoryBind(RepositoryBindEvent e)
		{
			Exception error = null;
			IRepositoryLocator repository = e.Repository;
			try
			{
				// Binding creates the replicator when the locator has none yet, so a later push or
				// pull can find it.
				IReplicator replicator = GetReplicator(repository, true);
				replicator.AllowCreate = e.Parameters.AllowCreate;
				// UnBind takes precedence over RefreshBinding; with neither flag the replicator
				// runs a full setup.
				if (e.Parameters.UnBind)
				{
					e.Status = await replicator.UnBindAsync();
				}
				else if (e.Parameters.RefreshBinding)
				{
					e.Status = await replicator.BindAsync();
				}
				else
				{
					e.Status = await replicator.SetupAsync();
				}
				Trace(ShowVerbose, "M4372-05: bind " + repository.Location.Quote() + " succeeded:"
					, replicator.ToString(), e.Status.ToDebugString());
			}
			catch (Exception scope)
			{
				// The failure is wrapped with the repository location and handed back to the
				// waiting caller through e.Complete.
				error = new ApplicationException("E5154-06: DORLERIA repository " + repository.Location.Quote() + " bind operation failed.", scope);
			}
			e.Complete(error);
		}

		private async void ProcessReplicationPush(ReplicationPushEvent e)
		{
			Exception error = null;
			try
			{
				// A null repository means a push to every known replicator; once they all finish,
				// a PushCompletedEvent is queued.
				if (e.Repository == null)
				{
					await Task.WhenAll(GetReplicators().Select(r => r.PushAsync())).ContinueWith(r => QueueEvent(new PushCompletedEvent()));
				}
				else
				{
					IReplicator replicator = GetReplicator(e.Repository, false);
					if (replicator != null)
					{
						await replicator.PushAsync();
					}
					else
					{

						// Pushing to a specific repository never creates a replicator, so the
						// repository must have been bound first.
						throw new ArgumentException("E4271-20: DORLERIA collection " + CollectionName.Quote() + " replicator " + e.Repository.Location.Quote() + " was not found.");
					}
				}
			}
			catch (Exception exc)
			{
				exc = exc.PruneToSignificant();
				// Failures are both logged and returned to the waiting caller; the location part
				// is empty when every replicator was being pushed.
				Warning(true, "W5015-07: DORLERIA collection " + CollectionName.Quote() + " replicator " + e.Repository?.Location.Quote() + " failed:", exc);
				error = exc;
			}
			e.Complete(error);
		}

		private void ProcessPushCompleted(PushCompletedEvent e)
		{
			// Clears the flag that ProcessChangeSetInserted tests before scheduling a push.
			if (_changesetinserted)
			{
				_changesetinserted = false;
			}
		}

		private async void ProcessRepositoryPull(ReplicationPullEvent e)
		{
			Exception error = null;
			try
			{
				IReplicator replicator = GetReplicator(e.Repository, false);
				// Only DORLERIACollectionReplicator supports pulling; a missing replicator (null)
				// fails the same type test and lands in the error branch.
				if (replicator is DORLERIACollectionReplicator dorleria)
				{
					await dorleria.PullAsync();
				}
				else
				{
					throw new ArgumentException("E4271-20: DORLERIA4260 replicator for " + e.Repository + " was not found.");
				}
			}
			catch (Exception exc)
			{
				error = exc;
			}
			e.Complete(error);
		}

		private void ProcessChangeSetInserted(ChangeSetInsertedEvent e)
		{
			// While the flag is clear and the collection is mounted, an insertion sets a timeout
			// that queues a push to every replicator after ReplicationAggregationInterval.
			if (!_changesetinserted)
			{
				if (State is Mounted)
				{
					Timers.SetTimeout(this, ReplicationAggregationInterval, () =>
				{
					QueueEvent(new ReplicationPushEvent());
				});
				}
			}
		}

		private void ProcessManifestChanged(ManifestChangedEvent e)
		{
			// A deleted manifest leaves the replicators' current manifest untouched.
			if (!e.IsDeleted)
			{
				ApplyManifest();
			}
		}

		private void ProcessReportStream(ReportStreamEvent e)
		{
			// The worker thread starts on the first report, not in the constructor.
			if (!_reportthread.IsAlive)
			{
				_reportthread.Start();
			}
			bool signal;
			lock (_reportqueue)
			{
				// The signal is needed only when the queue was empty, because the worker drains
				// everything queued each time it wakes; the AutoResetEvent then rearms for the
				// next batch.
				signal = _reportqueue.Count == 0;
				_reportqueue.Enqueue(e);
			}
			if (signal)
			{
				_reportsignal.Set();
			}
		}

		private void ProcessRetransmit(RetransmitEvent e)
		{
			Exception error = null;
			try
			{
				// The stored procedure runs on the event-processing thread and any failure is
				// returned through the event's task.
				ScheduleRetransmission();
			}
			catch (Exception exception)
			{
				error = exception;
			}
			e.Complete(error);
		}

		private void ProcessDisposeCompleted(DisposeCompletedEvent e)
		{
			if (State is Disposing)
			{
				SetState(new Final());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessDispose(DisposeEvent e)
		{
			bool async = false;
			// From Mounted the caller waits while the state moves to Disposing; a second dispose
			// during Disposing joins the same wait; from any other state the object goes straight
			// to Final.
			if (State is Mounted)
			{
				async = _disposewaiters.Enqueue(e);
				SetState(new Disposing());
			}
			else if (State is Disposing)
			{
				async = _disposewaiters.Enqueue(e);
			}
			else
			{
				SetState(new Final());
			}
			// When the waiter queue did not take the event, nothing else will complete it, so it
			// completes here.
			if (!async) e.Complete();
		}

		private void ProcessError(ErrorEvent e)
		{
			Exception error = e.Error.PruneToSignificant();
			Warning(true, "W4270-14: DORLERIA file-system failed in state"
				+ " [" + (State as object)?.ToString() + "]: " + error.Message
				, (RedactConnectionString(ConnectionString), CollectionName).ToDebugString(), error);
			// The first error is kept; later errors while already Failed are logged but do not
			// replace it.
			if (State is not Failed)
				SetState(new Failed(error));
		}

		public void Mount(
			string collectionuri,
			string repositoryuri = null,
			string localfile = null)
		{
			// Blocks until the mount reaches Mounted or Failed; WaitAndValidate surfaces a mount
			// failure as an exception here.
			QueueEvent(new MountEvent(localfile, repositoryuri, collectionuri)).WaitAndValidate();
		}

		public IEnumerable<string> GetFiles(string pathspec)
		{
			return IO.GetFiles(pathspec);
		}

		public void CreateDirectory(string pathspec)
		{
			IO.CreateDirectory(pathspec);
		}

		public Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite)
		{

			string[] segments = TranslatePath(pathspec);

			// Reads only the entry itself (depth 0); an entry marked Deleted is treated like one
			// that does not exist.
			Change stats = IO.Read(new ReadOptions { IncludeSelf = true, MaximumDepth = 0, Path = segments }).Elements?.LastOrDefault();
			if (stats is { Kind: Template.Deleted })
				stats = null;

			IStreamLocator locator = null;

			if (stats == null)
			{
				// With no live entry, Open and Truncate fail, while the creating modes and Append
				// go ahead with an empty stream.
				switch (mode)
				{
					case FileMode.CreateNew:
					case FileMode.Create:
					case FileMode.OpenOrCreate:
					case FileMode.Append:
						break;
					default:
						throw new FileNotFoundException("E4301-02: file " + pathspec.Quote() + " not found.");
				}
			}
			else
			{
				// Entries whose kind cannot hold content, such as a directory, cannot be opened as
				// files.
				if (stats.Kind.CanHaveContent())
				{
					locator = ExtractStreamLocator(stats);
					switch (mode)
					{
						case FileMode.CreateNew:
							throw new ApplicationException("E4301-03: file exists.");
						// Create drops both the content and the old entry, so the new write
						// carries no earlier incarnation and no bindings; Truncate drops only the
						// content and keeps the entry.
						case FileMode.Create:
							locator = null;
							stats = null;
							break;
						case FileMode.Truncate:
							locator = null;
							break;
					}
				}
				else
				{
					throw new FileNotFoundException("E4275-56: object has no associated content.");
				}
			}

			// Any access that includes Write, ReadWrite for example, opens the stream for writing.
			bool forread = (access & FileAccess.Write) == 0;
			// Repository bindings come from the existing entry's binding source; a new file gets
			// null.
			RepositoryLocatorList bindings = ConvertRepositoryBindings(stats);

			DORLERIA4260Stream stream = new DORLERIA4260Stream(this, segments, locator, forread, bindings, stats);
			switch (mode)
			{
				case FileMode.Append:
					// Append positions at the end; for a new file Length is 0.
					stream.Position = stream.Length;
					break;
			}

			return stream;
		}

		Stream IDynamicContentSource.OpenContent(IStreamContent content)
		{
			DORLERIA4260Stream stream;
			IStreamLocator locator = ExtractStreamLocator(content);
			if (locator != null)
			{
				// Content opened this way has no path or bindings and is read-only, so it cannot
				// be reported back as a write.
				stream = new DORLERIA4260Stream(this, null, locator, true, null, null);
			}
			else
			{
				throw new ArgumentException("E4343-12: content unavailable.");
			}
			return stream;
		}

		public void Delete(string pathspec)
		{
			bool deletable;
			if (IO.GetStats(pathspec) is { } stats)
			{
				// Directories and files are deleted; an entry already marked Deleted is a silent
				// no-op; the collection root must be unmounted instead.
				switch (stats.Kind)
				{
					case Template.Directory:
					case Template.File:
						deletable = true;
						break;
					case Template.Deleted:
						deletable = false;
						break;
					case Template.Collection:
						throw new ApplicationException("E4275-03: collection root cannot be deleted, use unmount.");
					default:
						throw new ApplicationException("E4275-03: object cannot be deleted.");
				}
			}
			else
			{
				throw new FileNotFoundException("E4275-02: object " + pathspec.Quote() + " was not found.");
			}

			if (deletable)
			{
				// A delete is written as a change set holding one delete element for the path.
				ChangeSet delete = ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.Delete(pathspec));
				IO.Write(delete, null);
			}
		}

		public Change Stats(string pathspec)
		{
			return IO.GetStats(pathspec);
		}

		public CollectionReplicationStatus GetReplicationStatus()
		{
			var result = IO4260.GetReplicationStatus();
			var rs = result;
			IReplicator replicator;
			// Each publication's state comes from its live replicator, or Unspecified when none is
			// registered; a publication is enabled only when its replicator is in the Setup state.
			if (rs.Publications is { } publications)
				foreach (var ps in publications)
				{
					IRepositoryLocator locator = Manager.GetRepositoryLocator(ps.RepositoryURI);
					lock (_replications)
					{
						_replications.TryGetValue(locator, out replicator);
					}
					ps.State = replicator != null ? replicator.GetReplicatorState() : ReplicatorState.Unspecified;
					ps.IsEnabled = ps.State == ReplicatorState.Setup;
				}
			return result;
		}

		public void UnMount()
		{
			Dispose();
		}

		public CollectionPublisherStatus BindToRepository(IRepositoryLocator repository, ReplicationBindParameters parameters = null)
		{
			var e = QueueEvent(new RepositoryBindEvent(repository, parameters)).WaitAndValidate();
			return e.Status;
		}

		public void Push(IRepositoryLocator repository)
		{
			Check(!IsProcessing);
			// A null argument falls back to DefaultRepository, and the local "." repository is
			// rejected, because a push needs a remote target.
			repository = repository ?? DefaultRepository;
			Check(repository != null, "E4298-06: no repository specified.");
			Check(!IsLocalRepository(repository), "E4298-05: remote repository required.");
			QueueEvent(new ReplicationPushEvent(repository)).WaitAndValidate();
		}

		public void Pull(IRepositoryLocator repository)
		{
			Check(!IsProcessing);
			Check(repository != null);
			QueueEvent(new ReplicationPullEvent(repository)).WaitAndValidate();
		}

		/// <summary>
		/// Synchronize (pull/push) with repositories as one.
		/// </summary>
		/// <param name="uris">Repository URIs.</param>
		public void Synchronize(IEnumerable<string> uris)
		{
			// Blocks the caller until every repository has been synchronized or the aggregate
			// failure is thrown.
			SynchronizeAsync(uris).Wait();
		}

		public async Task<CollectionPublisherStatus> BindToRepositoryAsync(IRepositoryLocator repository, ReplicationBindParameters parameters = null)
		{
			var e = await QueueEventAsync(new RepositoryBindEvent(repository, parameters));
			return e.Status;
		}

		public async Task PushAsync(IRepositoryLocator repository)
		{
			repository = repository ?? DefaultRepository;
			// Unlike Push, this skips the remote-repository and non-null checks.
			var e = await QueueEventAsync(new ReplicationPushEvent(repository));
		}

		public Task PullAsync(IRepositoryLocator repository)
		{
			ReplicationPullEvent e = QueueEvent(new ReplicationPullEvent(repository));
			// The queued event is used as the IAsyncResult; the end action validates it, so a pull
			// error faults the returned task.
			return Task.Factory.FromAsync(e, u => { e.WaitAndValidate(); });
		}

		public async Task SynchronizeAsync(IEnumerable<string> uris, bool allowcreate = false)
		{
			Exception error = null;
			var rs = GetReplicationStatus();
			// The ordered set collapses a repository that is both requested and already published
			// into one entry.
			var repositories = new OrderedSet<IRepositoryLocator>();
			if (uris != null)
			{
				repositories.AddRange(uris.Select(r => Manager.GetRepositoryLocator(r)));
			}
			if (rs.Publications is { } publications)
			{
				foreach (var ps in rs.Publications)
				{
					repositories.Add(Manager.GetRepositoryLocator(ps.RepositoryURI));
				}
			}
			// Only remote repositories are synchronized; if none remain, the method returns
			// without doing anything.
			repositories.RemoveWhere(r => !RepositoryUriValidator.IsRemoteRepository(r.Location));
			if (repositories.Count > 0)
			{
				Trace(ShowVerbose, "M4376-07: synchronize " + repositories.Count + " repositories ..."
					, repositories.Select(e => e.Location).ToSeparatorList("\n"));
				Task[] tasks = repositories.Select(r => SynchronizeAsync(r, allowcreate)).ToArray();
				Trace(ShowVerbose, "M4496-09: waiting for synchronization ...");
				try
				{
					await Task.WhenAll(tasks);
				}
				catch (Exception)
				{
					// All task exceptions are merged into one, logged, and attached to the
					// exception thrown below if the whole run counts as failed.
					error = tasks.Select(t => t.Exception).OfType<Exception>().CombineToOne();
					Warning(true, "W5175-07: DORLERIA collection " + CollectionName.Quote() + " synchronization completed with errors:", error);
				}
				if (!SynchronizeAssess(tasks))
				{
					throw new CollectionSynchronizationException("E5175-08: DORLERIA collection " + CollectionName.Quote() + " synchronization failed:", error);
				}
				Trace(ShowVerbose, "M4376-08: synchronize completed.");
			}
		}

		private bool SynchronizeAssess(Task[] tasks)
		{
			bool success;
			int count = tasks.Length;
			int faultorcancel = tasks.Count(t => t.IsFaulted || t.IsCanceled);
			// Synchronization fails only when every task faulted or was cancelled; with three
			// repositories and two failures, 2 < 3, so it succeeds after the warning.
			success = count == 0 || faultorcancel < count;
			return success;
		}

		public async Task SynchronizeAsync(IRepositoryLocator locator, bool allowcreate = false)
		{
			// Bind, pull and push run strictly in that order for one repository; binding with
			// AllowCreate creates the replicator that pull and push then require.
			await BindToRepositoryAsync(locator, new ReplicationBindParameters { AllowCreate = allowcreate });
			await PullAsync(locator);
			await PushAsync(locator);
		}

		public Task Retransmit()
		{
			return QueueEvent(new RetransmitEvent()).Task;
		}

		private void MountWork(Mounting mounting)
		{
			DORLERIA4260Namespace nsio;
			MountEvent trigger = mounting.Trigger;
			string containerfile = trigger.ContainerFile;
			string colluri = trigger.CollectionURI;
			try
			{
				// The namespace needs either a local container file or a database connection
				// string.
				Check(containerfile != null || ConnectionString != null, "E4273-11: DORLERIA4260 container-file or connection-string required.");
				if (Security == null)
					Warning(ShowVerbose, "W4319-02: collection " + colluri.Quote() + " mounting with NO security.");

				nsio = new DORLERIA4260Namespace(this, colluri, containerfile, Security, Options);
				nsio.ConnectionString = ConnectionString;
				if (ConnectionString != null)
					Trace(ShowVerbose, "M4297-21: using database " + RedactConnectionString(ConnectionString).Quote() + " ...");
				// Progress reports are forwarded to a sink only when the service provider offers
				// one.
				if (WSBUS.TryGetService<IProgressReportingSink>(out var reporting))
					nsio.Progress += (object sender, ProgressReportEventArgs args) => reporting.Report(sender, args);
				// Setup runs before MountCompleteEvent is queued, so the Mounted state always
				// holds a namespace that is already set up.
				nsio.Setup();
				QueueEvent(new MountCompleteEvent(nsio));
			}
			catch (Exception exception)
			{
				Warning(true, "W5027-01: collection " + colluri.Quote() + " mount failed [" + exception.GetType().Name + "]:", (trigger.ContainerFile, RedactConnectionString(ConnectionString)).ToDebugString(), exception);
				// The ErrorEvent moves the state to Failed, which releases the waiting Mount call
				// with this exception.
				QueueEvent(new ErrorEvent(exception));
			}
		}

		private static string RedactConnectionString(string connectionstring)
		{
			// Null or empty input is returned as it is.
			if (string.IsNullOrEmpty(connectionstring))
				return connectionstring;
			try
			{
				var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionstring };
				// Password and Pwd values are replaced by "*****"; a string the builder cannot
				// parse is masked entirely, as shown in the catch.
				foreach (string key in new[] { "Password", "Pwd" })
					if (builder.ContainsKey(key))
						builder[key] = "*****";
				return builder.ConnectionString;
			}
			catch (ArgumentException)
			{
				return "*****";
			}
		}

		private void UnMountWork()
		{
			try
			{
				IReplicator[] replicators;
				// The dictionary is emptied under the lock so no handler reaches these replicators
				// while they are closing.
				lock (_replications)
				{
					replicators = _replications.Values.ToArray();
					_replications.Clear();
				}
				Task[] tasks = replicators.Select(r => r.Close()).ToArray();
				// Waits at most 15000 ms (15 seconds) for all closes; on timeout it only warns,
				// and the replicators are still disposed.
				if (!Task.WaitAll(tasks, 15000))
				{
					Warning(true, "W4920-10: waiting for replicator tasks timed out.");
				}
				Trace(ShowVerbose, "M4377-09: unmount completed.");
				foreach (IReplicator replicator in replicators)
				{
					replicator.Dispose();
				}
			}
			catch (Exception exception)
			{
				Warning(true, "E4375-25: replicator unmount PUSH error.", exception);
			}
			// Queued whether or not closing succeeded, so the state always moves on from Disposing
			// to Final.
			QueueEvent(new DisposeCompletedEvent());
		}

		private void ReportWorker()
		{
			ReportStreamEvent sre;
			// Disposed in the finally block when the worker leaves its loop.
			WaitableContext context = new WaitableContext(true, this);
			Trace(ShowVerbose, "M5099-13: DORLERIA report worker starting ...");
			try
			{
				// Each wake-up drains the whole queue; the disposal flag is checked only on
				// wake-up, before draining.
				while (_reportsignal.WaitOne())
				{
					if (_wasdisposed)
						break;
					for (; ; )
					{
						lock (_reportqueue)
						{
							sre = _reportqueue.Count > 0 ? _reportqueue.Dequeue() : null;
						}
						if (sre == null)
							break;
						Exception exception = null;
						try
						{
							// Blocks this thread on the asynchronous work, so reports are
							// processed one at a time in the order they were queued.
							sre.Result = ReportStreamWork(sre.Parameters).Result;
						}
						catch (Exception exc)
						{
							exception = exc;
						}
						// The waiting stream receives either the persisted locator or the error.
						sre.Complete(exception);
					}
				}
			}
			catch (Exception exc)
			{
				Warning(true, "W5099-13: DORLERIA report worker error: " + exc.Message, exc);
			}
			finally
			{
				context.Dispose();
			}
			Trace(ShowVerbose, "M5099-13: DORLERIA report worker terminated.");
		}

		internal Task<IStreamLocator> ReportStream(DORLERIA4260Stream source)
		{
			// The returned task completes once ReportWorker has handled this report.
			return QueueEvent(new ReportStreamEvent(source)).Task;
		}

		internal async Task<IStreamLocator> ReportStreamWork(DORLERIA4260Stream source)
		{
			// Only modified streams that have a path can be reported; streams opened through
			// OpenContent have no path.
			Check(source.WasModified, "E4279-09: DORLERIA4260 stream was not modified.");
			Check(source.PathSegments != null, "E4343-13: DORLERIA4260 stream has not path.");
			IStreamLocator locator = source.Locator;
			Trace(
				ShowStreamIO,
				"M4298-12: DORLERIA stream [" + (source as object)?.ToString() + "]" +
					" was modified, locator [" + (locator as object)?.ToString() + "]" +
					(locator.IsPersistent ? " (persistent)" : "") + ":",
				locator.ToDebugString(),
				Log.GetStackTrace()
		   );
			// A non-persistent locator is first written to the repositories currently bound to
			// replicators; the locator returned by the writer is the one recorded.
			if (!locator.IsPersistent)
			{
				locator = await Manager.GetWriter(RepositoryBindings).WriteAsync(locator);
				Trace(
					ShowStreamIO,
					"M4262-30: DORLERIA stream [" + (source as object)?.ToString() + "]" +
					" locator [" + (locator as object)?.ToString() + "] persisted:",
					locator.ToDebugString()
				);
			}
			Change change = ConvertToChange(source.PathSegments, locator);
			Change originalchange = source.OriginalStats;
			// For a stream over an existing entry, the new change carries that entry's
			// incarnation; a file created new has none.
			if (originalchange != null)
			{
				change = change.WithIncarnation(originalchange.Incarnation);
			}
			ChangeSet cset = ChangeSetFactory.CreateChangeSet().WithElement(change);
			// The change set returned by Write replaces the local one and is what the trace below
			// shows.
			cset = IO.Write(cset);
			Trace(ShowStreamIO, "M4262-25: DORLERIA stream " + locator.ContentKey.To20String()
				+ " write to " + source.PathSegments.ToPath().Quote() + ":",
				cset.ToDebugString(), locator.ToDebugString());
			return locator;
		}

		private Change ConvertToChange(string[] names, IStreamLocator locator)
		{
			Check(locator.ContentKey != null, "E4262-35: locator content-key required.");
			Change element;
			// The path is built from the leaf up: for ["a","b","c.txt"] the reversed order is
			// c.txt, b, a, so the file element "c.txt" gets "b" and then "a" prepended, giving
			// a/b/c.txt.
			var segments = names.Cast<string>().Reverse();
			IStreamContent content = new DORLERIA4260Content(this, locator);
			element = ChangeSetFactory.File(segments.First());
			element = element.WithContent(content);
			foreach (var part in segments.Skip(1))
			{
				element = element.PrependPath(part);
			}
			return element;
		}

		internal void OnChangeSetInserted(ChangeSet cset)
		{
			// Only the fact of an insertion is queued; the change set itself is not passed on.
			QueueEvent(new ChangeSetInsertedEvent());
		}

		internal void OnManifestChanged(ChangeSet cset, bool deleted)
		{
			QueueEvent(new ManifestChangedEvent(deleted));
		}

		private IReplicator GetReplicator(IRepositoryLocator locator, bool createif)
		{
			// Must run during event processing; with createif false, a missing replicator yields
			// null.
			locator = locator ?? throw new ArgumentNullException(nameof(locator));
			Check(IsProcessing);
			IReplicator replicator;
			lock (_replications)
			{
				if (!_replications.TryGetValue(locator, out replicator) && createif)
				{
					// A new replicator takes its repository, security context, service provider
					// and aggregation setting from this file system.
					CollectionReplicationParameters parameters = new CollectionReplicationParameters();
					parameters.Repository = locator;
					parameters.Security = Security;
					parameters.WSBUS = WSBUS;
					parameters.UseAggregation = UseAggregation;
					replicator = new DORLERIACollectionReplicator(IO4260, parameters);
					_replications.Add(locator, replicator);
				}
			}
			return replicator;
		}

		private IReplicator[] GetReplicators()
		{
			lock (_replications)
				return _replications.Values.ToArray();
		}

		private void ScheduleRetransmission()
		{
			// Runs a replication-control procedure with action "retransmit" for this collection
			// over the namespace's connection.
			using (var context = new DbCommandContext(IO4260.GetConnection(), true))
			{
				context.PrepareProcedure("DORLERIA_P_ReplicationControl");
				context.AddParameter("CollectionURI", CollectionURI);
				context.AddParameter("Action", "retransmit");
				context.Command.ExecuteNonQuery();
			}
		}

		private IPublicationManifest ReadManifest()
		{
			IPublicationManifest manifest;
			try
			{
				// Any failure to open or parse the manifest yields null, which ApplyManifest
				// reports as unavailable.
				using (Stream input = OpenFile("manifest.xml"))
					manifest = XmlManifestFactory.Read(input);
			}
			catch (Exception exception)
			{
				Warning(true, "W4964-01: manifest read error, ignored: " + exception.Message, exception);
				manifest = null;
			}
			return manifest;
		}

		/// <summary>
		/// Async void: it is started from ProcessManifestChanged and not awaited, so errors from
		/// the replicators' SetManifest calls do not reach the event.
		/// </summary>
		private async void ApplyManifest()
		{
			IPublicationManifest manifest = ReadManifest();
			if (manifest != null)
			{
				IReplicator[] replicators = Replicators;
				await Task.WhenAll(replicators.Select(r => r.SetManifest(manifest)));
			}
			else
			{
				Warning(true, "W4966-12: manifest unavailable.");
			}
		}

		private string[] TranslatePath(string pathspec)
		{
			return PathBuilder.Parse(pathspec).ToArray();
		}

		private IStreamLocator ExtractStreamLocator(Change stats)
		{
			IStreamLocator locator = null;
			if (stats != null)
			{
				// Stats without stream content yield a null locator, logged only when warning
				// traces are enabled.
				if (stats.Content is IStreamContent content)
				{
					locator = ExtractStreamLocator(content);
				}
				else
				{
					Warning(ShowWarnings, "W4262-08: stream locator unavailable [" + (stats as object)?.ToString() + "].");
				}
			}
			return locator;
		}

		private IStreamLocator ExtractStreamLocator(IStreamContent content)
		{
			IStreamLocator locator = null;
			string source = content.Source;
			if (source != null)
			{
				// Only sources that start with "~" are accepted; the rest is Base32 text of a
				// serialized locator, which must be persistent and carry a content key.
				if (source.StartsWith("~"))
				{
					byte[] image = Base32Encoding.GetBytes(source.Substring(1));
					LocatorSerializer serializer = new LocatorSerializer();
					locator = serializer.Deserialize(image);
					Check(locator.IsPersistent);
					Check(locator.ContentKey != null);
				}
				else
				{
					Warning(true, "W4343-10: stream content source was not accepted.", source);
				}
			}
			else
			{
				Warning(true, "W4343-11: stream content source was not specified.");
			}
			return locator;
		}

		private bool IsLocalRepository(IRepositoryLocator argument)
		{
			// A location of "." is local; every other location is treated as remote.
			return "." == argument.Location;
		}

		private Task<T> QueueEventAsync<T>(T e) where T: WaitableEventBase
		{
			// The result is the validated event itself, so handler output such as
			// RepositoryBindEvent.Status can be read from it and errors fault the task.
			return Task.Factory.FromAsync(QueueEvent(e), u => e.WaitAndValidate());
		}

		private RepositoryLocatorList GetRepositoryBindings()
		{
			lock (_replications)
				return new RepositoryLocatorList(_replications.Select(r => r.Key));
		}

		private RepositoryLocatorList ConvertRepositoryBindings(object argument)
		{
			// A Change is unwrapped to its BindingSource and tested again; a URI sequence is
			// looked up, a binding source supplies its own repositories, and null yields null.
			for (; ; )
			{
				if (argument == null)
					return null;
				if (argument is IEnumerable<string> uris)
					return new RepositoryLocatorList(RepositoryManager.Lookup(uris));
				if (argument is IRepositoryBindingSource source)
					return source.GetRepositories();
				if (argument is Change change)
					argument = change.BindingSource;
				else
					break;
			}
			// Any other argument type is logged and yields no bindings.
			Warning(true, "W5016-12: repository binding argument [" + argument?.ToString() + "] was not accepted.");
			return null;
		}

		private class Mounting: StateBase
		{
			public MountEvent Trigger { get ; }
			public Mounting(MountEvent trigger)
			{
				Trigger = trigger;
			}
		}

		private class Mounted: StateBase
		{

			/// <summary>
			/// Carries the namespace created by MountWork, which the IO property reads.
			/// </summary>
			public MountCompleteEvent E { get; }

			public INamespace IO
			{
				get
				{
					return E.NSIO;
				}
			}

			public Mounted(MountCompleteEvent e)
			{
				E = e;
			}
		}

		private class Disposing: StateBase
		{
			public Disposing()
			{
			}
		}
		private class Failed: StateBase
		{

			/// <summary>
			/// The error that caused the failure, also passed to the mount waiters on entering this
			/// state.
			/// </summary>
			public Exception Error { get; }

			public Failed(Exception error)
			{
				Error = error;
			}
		}

		private class MountEvent: WaitableEventBase
		{
			public string ContainerFile
			{
				get;
			}

			public string CollectionURI
			{
				get;
			}

			public string RepositoryURI
			{
				get;
			}

			public MountEvent(string localfile, string ruri, string colluri)
			{
				ContainerFile = localfile;
				RepositoryURI = ruri;
				CollectionURI = colluri;
			}
		}

		private class MountCompleteEvent: EventBase
		{

			public INamespace NSIO { get; }
			public MountCompleteEvent(INamespace nsio)
			{
				NSIO = nsio;
			}
		}

		private class RepositoryBindEvent: WaitableEventBase
		{

			/// <summary>
			/// Written by ProcessRepositoryBind and read by the caller once the event completes.
			/// </summary>
			public CollectionPublisherStatus Status = null;
			public IRepositoryLocator Repository { get; }
			public ReplicationBindParameters Parameters { get; }

			public RepositoryBindEvent(IRepositoryLocator repository, ReplicationBindParameters parameters)
			{
				Repository = repository;
				// Missing parameters default to a new ReplicationBindParameters, so handlers can
				// read them without a null check.
				Parameters = parameters ?? new ReplicationBindParameters();
			}
		}

		private class ReplicationPushEvent: WaitableEventBase
		{

			public IRepositoryLocator Repository
			{
				get;
			}

			// repository == null => all repositories
			public ReplicationPushEvent(IRepositoryLocator repository = null)
			{
				Repository = repository;
			}
		}

		private class PushCompletedEvent : EventBase
		{
			public PushCompletedEvent()
			{
			}
		}

		private class ReplicationPullEvent: WaitableEventBase
		{

			public IRepositoryLocator Repository
			{
				get;
			}

			public ReplicationPullEvent(IRepositoryLocator repository)
			{
				Repository = repository;
			}
		}

		private class RetransmitEvent: WaitableEventTaskBase<int>
		{
			public RetransmitEvent()
				: base()
			{
			}
		}

		private class ErrorEvent: EventBase
		{

			public Exception Error
			{
				get;
			}

			public ErrorEvent(Exception error)
			{
				Error = error;
			}
		}

		private class ChangeSetInsertedEvent: EventBase
		{

			public ChangeSetInsertedEvent()
			{
			}
		}

		private class ManifestChangedEvent: EventBase
		{

			public bool IsDeleted
			{
				get;
			}

			public ManifestChangedEvent(bool deleted)
			{
				IsDeleted = deleted;
			}
		}

		/// <summary>
		/// Carries the modified stream as its parameter; ReportWorker sets the persisted locator as
		/// its result.
		/// </summary>
		private class ReportStreamEvent : WaitableEventTaskBase<DORLERIA4260Stream, IStreamLocator>
		{
			public ReportStreamEvent(DORLERIA4260Stream source)
				: base(source)
			{
			}
		}

		private class DisposeEvent: WaitableEventBase
		{

			public DisposeEvent()
			{
			}
		}

		private class DisposeCompletedEvent: EventBase
		{

			public DisposeCompletedEvent()
			{
			}
		}
	}
}
