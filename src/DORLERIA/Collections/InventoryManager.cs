namespace DORLERIA.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Threading.Tasks;
	using Common;
	using Common.Collections;
	using Common.Stateful;
	using static Common.StringExtensions;
	using DORLERIA.Extensions;
	using DORLERIA.Exceptions;
	using DORLERIA.Collections.Data;
	using DORLERIA.Diagnostics;
	using DORLERIA.Interfaces;
	using DORLERIA.Manifest;
	using DORLERIA.Notifications;
	using DORLERIA.Repositories;
	using DORLERIA.Repositories.Data;
	using DORLERIA.Contacts;
	using DORLERIA.FileSystems;
	using DORLERIA.Publications;
	using DORLERIA.Publications.Data;
	using global::Security.Context;

	/// <summary>
	/// Inventory mounter.
	/// </summary>
	/// <remarks>
	/// This is an internal class, intended for use only within the <see cref="DORLERIAWorkspace"/>.
	/// </remarks>
	internal class InventoryManager
		: StatefulObject, IInventoryManager, IDisposable
	{
		readonly object _syncroot = new object();

		/// <summary>
		/// Construct an instance of the <see cref="InventoryManager"/> object.
		/// </summary>
		/// <param name="workspace">The workspace to manage.</param>
		/// <param name="selector">[<b>Default</b>: <c>0</c>] The mountable inventory to use.</param>
		public InventoryManager(DORLERIAWorkspace workspace, string selector = null)
		{
			ID = ObjectNumberFactory.GetNextID();
			Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
			Selector = selector ?? "0";
			_disposal = new DisposalContext(true);
			_mountwaiters = new WaitableEventQueue<MountStartEvent>();
			_closewaiters = new WaitableEventQueue<CloseEvent>();
			_unmountlist = new OrderedSet<string>();
			InvalidateServices();
			AddHandler<MountStartEvent>(ProcessMountStart);
			AddHandler<MountCompleteEvent>(ProcessMountComplete);
			AddHandler<NotificationReceiveEvent>(ProcessNotificationReceive);
			AddHandler<NotificationCaptureEvent>(ProcessNotificationCapture);
			AddHandler<CloseCompleteEvent>(ProcessCloseComplete);
			AddHandler<UnMountedEvent>(ProcessUnMounted);
			AddHandler<ErrorEvent>(ProcessError);
			AddHandler<CloseEvent>(ProcessClose);
		}

		#region State

		/// <summary>
		/// Indicates the inventory is mounting.
		/// </summary>
		protected class Mounting
			: StateBase
		{
		}

		/// <summary>
		/// Indicates the inventory is available.
		/// </summary>
		protected class Available
			: StateBase
		{
			/// <summary>
			/// Returns the inventory collection manager entry.
			/// </summary>
			public ICollectionManagerEntry Entry { get; }

			/// <summary>
			/// Construct an instacne of the <see cref="Available"/> state object.
			/// </summary>
			/// <param name="entry">The ewntry to set.</param>
			public Available(ICollectionManagerEntry entry)
			{
				Entry = entry;
			}
		}

		/// <summary>
		/// Indicates the inventory is not available.
		/// </summary>
		protected class Unavailable
			: StateBase
		{
			/// <summary>
			/// Returns the reason for the failure.
			/// </summary>
			public Exception Error { get; }

			/// <summary>
			/// Construct an instance of the <see cref="Unavailable"/> state object.
			/// </summary>
			/// <param name="error">The reason for the failure.</param>
			public Unavailable(Exception error)
			{
				Error = error;
			}
		}

		/// <summary>
		/// Indicates the inventory is closing.
		/// </summary>
		protected class Closing
			: StateBase
		{
			/// <summary>
			/// Returns the previous state.
			/// </summary>
			public Available Previous { get; }

			/// <summary>
			/// Construct an instance of the <see cref="Closing"/> state object.
			/// </summary>
			public Closing(Available available)
			{
				Previous = available;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Triggers inventory mount operation.
		/// </summary>
		protected class MountStartEvent
			: WaitableEventTaskBase<int>
		{
		}

		/// <summary>
		/// Indicates the inventory mounted.
		/// </summary>
		protected class MountCompleteEvent
			: EventBase
		{
			/// <summary>
			/// The entry result.
			/// </summary>
			public ICollectionManagerEntry Entry { get; }

			/// <summary>
			/// Construct an instance of the <see cref="MountCompleteEvent"/> event object.
			/// </summary>
			/// <param name="entry">The mounted entry.</param>
			public MountCompleteEvent(ICollectionManagerEntry entry)
			{
				Entry = entry;
			}
		}

		/// <summary>
		/// Triggers a notification received event.
		/// </summary>
		protected class NotificationReceiveEvent
			: EventBase
		{
			/// <summary>
			/// Returns the notification arguments.
			/// </summary>
			public NotificationEventArgs Arguments { get; }

			/// <summary>
			/// Construct an instance of the <see cref="NotificationReceiveEvent"/> object.
			/// </summary>
			public NotificationReceiveEvent(NotificationEventArgs args)
			{
				Arguments = args;
			}
		}

		/// <summary>
		/// Triggers an application notification capture.
		/// </summary>
		protected class NotificationCaptureEvent
			: EventBase
		{
			/// <summary>
			/// Returns the notification information.
			/// </summary>
			public INotificationInfo Info { get; }

			/// <summary>
			/// Construct an instance of the <see cref="NotificationCaptureEvent"/> object.
			/// </summary>
			public NotificationCaptureEvent(INotificationInfo info)
			{
				Info = info;
			}
		}

		/// <summary>
		/// Triggers unmount complete event.
		/// </summary>
		protected class UnMountedEvent
			: EventBase
		{
		}

		/// <summary>
		/// Triggers close operation.
		/// </summary>
		protected class CloseEvent
			: WaitableEventTaskBase<int>
		{
		}

		/// <summary>
		/// Indicates the shutdown process completed.
		/// </summary>
		protected class CloseCompleteEvent
			: EventBase
		{
		}

		/// <summary>
		/// Triggers a shutdown error.
		/// </summary>
		protected class ErrorEvent
			: EventBase
		{
			/// <summary>
			/// The error result.
			/// </summary>
			public Exception Error { get; }

			/// <summary>
			/// Construct an instance of the <see cref="ErrorEvent"/> event object.
			/// </summary>
			/// <param name="error">The error.</param>
			public ErrorEvent(Exception error)
			{
				Error = error;
			}
		}


		#endregion

		readonly WaitableEventQueue<CloseEvent> _closewaiters;
		readonly WaitableEventQueue<MountStartEvent> _mountwaiters;

		Lazy<IMountManager> _mountmanager;
		Lazy<IRepositoryPreferences> _repositorypreferences;
		Lazy<IContactManager> _contactmanager;
		Lazy<IDashboardManager> _dashboard;
		Lazy<IPostingManager> _postings;
		Lazy<INotificationStore> _notifications;
		Lazy<INotificationAcquirer> _notificationacquire;
		Lazy<IPublicationManager> _publications;

		readonly OrderedSet<string> _unmountlist;

		bool _closepending;

		DisposalContext _disposal;

		/// <summary>
		/// Returns the dashboard manager.
		/// </summary>
		public IDashboardManager Dashboard => _dashboard.Value;

		/// <summary>
		/// Returns the contact manager.
		/// </summary>
		public IContactManager ContactManager => _contactmanager.Value;

		/// <summary>
		/// Returns the inventory collection manager entry.
		/// </summary>
		public ICollectionManagerEntry Entry => (State as Available)?.Entry;

		/// <summary>
		/// Returns the inventory managers object number.
		/// </summary>
		public int ID { get; }

		/// <summary>
		/// Returns true when the inventory is being mounted.
		/// </summary>
		public bool IsMounting => State is Mounting;

		/// <summary>
		/// Returns true when the inventory is available.
		/// </summary>
		public bool IsAvailable => State is Available;

		/// <summary>
		/// Returns the mount manager.
		/// </summary>
		public IMountManager MountManager => _mountmanager.Value;

		/// <summary>
		/// Returns the notification acquirer object.
		/// </summary>
		public INotificationAcquirer NotificationAcquirer => _notificationacquire.Value;

		/// <summary>
		/// Returns the notification store object.
		/// </summary>
		public INotificationStore Notifications => _notifications.Value;

		/// <summary>
		/// Returns the posting manager.
		/// </summary>
		public IPostingManager Postings => _postings.Value;

		/// <summary>
		/// Returns the publication manager.
		/// </summary>
		public IPublicationManager Publications => _publications.Value;

		/// <summary>
		/// Returns the default repository.
		/// </summary>
		protected IRepositoryLocator Repository => Workspace.DefaultRepository;

		/// <summary>
		/// Returns the repository preferences manager.
		/// </summary>
		public IRepositoryPreferences RepositoryPreferences => _repositorypreferences.Value;

		/// <summary>
		/// Returns the workspace selector.
		/// </summary>
		public string Selector { get; }

		/// <summary>
		/// Returns true when this object has been disposed.
		/// </summary>
		public bool WasDisposed { get; private set; }

		/// <summary>
		/// Returns the default securiy object.
		/// </summary>
		protected ISecurityContext Security => Workspace.DefaultSecurity;

		/// <summary>
		/// Returns the workspace to mount/unmount.
		/// </summary>
		protected DORLERIAWorkspace Workspace { get; }

		/// <summary>
		/// Returns the object name.
		/// </summary>
		public override string ToString() => base.ToString() + "(" + ID + ")";

		#region State

		/// <summary>
		/// Configures transition tracing.
		/// </summary>
		protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(DORLERIAInventoryStateTraceFlag));

		/// <summary>
		/// Configures event tracing.
		/// </summary>
		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIAInventoryEventTraceFlag));

		#endregion

		#region Verbose

		/// <summary>
		/// Configures verbose tracing.
		/// </summary>
		protected bool Verbose
			=> ClassTrace.IsTraceEnabled(typeof(DORLERIAInventoryVerboseTraceFlag))
			|| ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceVerboseTraceFlag));

		/// <summary>
		/// Configures verbose tracing.
		/// </summary>
		protected bool ShowMount
			=> Verbose
			|| ClassTrace.IsTraceEnabled(typeof(DORLERIAMountVerboseTraceFlag));

		#endregion


		#region Constructor

		/// <summary>
		/// (Re)validate services.
		/// </summary>
		void InvalidateServices()
		{
			// A null field or an already created Lazy is replaced with a fresh one, so a remount
			// builds new services after the previous ones were disposed on close. A Lazy whose
			// value was never created is kept as it is.
			if (_mountmanager?.IsValueCreated ?? true)
			{
				_mountmanager = new Lazy<IMountManager>(ValidateMountManager);
			}
			if (_repositorypreferences?.IsValueCreated ?? true)
			{
				_repositorypreferences = new Lazy<IRepositoryPreferences>(ValidateRepositoryPreferences);
			}
			if (_contactmanager?.IsValueCreated ?? true)
			{
				_contactmanager = new Lazy<IContactManager>(ValidateContactManager);
			}
			if (_postings?.IsValueCreated ?? true)
			{
				_postings = new Lazy<IPostingManager>(ValidatePostingManager);
			}
			if (_dashboard?.IsValueCreated ?? true)
			{
				_dashboard = new Lazy<IDashboardManager>(ValidateDashboardManager);
			}
			if (_notifications?.IsValueCreated ?? true)
			{
				_notifications = new Lazy<INotificationStore>(ValidateNotifications);
			}
			if (_notificationacquire?.IsValueCreated ?? true)
			{
				_notificationacquire = new Lazy<INotificationAcquirer>(ValidateNotificationAcquirer);
			}
			if (_publications?.IsValueCreated ?? true)
			{
				_publications = new Lazy<IPublicationManager>(ValidatePublicationManager);
			}
		}

		IPublicationManager ValidatePublicationManager()
		{
			var fs = new SynchronizedFileAccessor(
				Workspace,
				DORLERIAWorkspace.DefaultPublicationStoreFileName,
				LockDomain.Local);
			var obj = new DORLERIAPublicationManager(fs);
			_disposal.AddDisposal(obj);
			return obj;
		}

		IMountManager ValidateMountManager()
		{
			var fs = new SynchronizedFileAccessor(
				Workspace,
				DORLERIAWorkspace.DefaultMountTableFileName,
				LockDomain.Local,
				enablenotifications: true);
			var obj = new MountManager(fs);
			_disposal.AddDisposal(obj);
			return obj;
		}

		IRepositoryPreferences ValidateRepositoryPreferences()
		{
			var fs = new SynchronizedFileAccessor(
				Workspace,
				DORLERIAWorkspace.DefaultRepositorySettingsFileName,
				LockDomain.Local);
			var obj = new RepositoryPreferencesManager(fs);
			_disposal.AddDisposal(obj);
			return obj;
		}

		IContactManager ValidateContactManager()
		{
			var contactmgr = new DORLERIAContactManager(Workspace, Array.Empty<string>());
			_disposal.AddDisposal(contactmgr);
			return contactmgr;
		}

		IPostingManager ValidatePostingManager()
		{
			var type = PartialTypeResolver.Resolve("DORLERIA.Shell.DORLERIAPostingManager");
			var postings = (IPostingManager)Activator.CreateInstance(type, Workspace);
			_disposal.AddDisposal(postings);
			return postings;
		}

		IDashboardManager ValidateDashboardManager()
		{
			try
			{
				var type = PartialTypeResolver.Resolve("DORLERIA.Dashboard.DORLERIADashboardManager");
				var obj = (IDashboardManager)Activator.CreateInstance(type, Workspace);
				_disposal.AddDisposal(obj);
				return obj;
			}
			catch (Exception error)
			{
				Warning(displaystate: true, "W4994-01: dashboard manager unavailable:", error);
				return default;
			}
		}

		INotificationStore ValidateNotifications()
		{
			try
			{
				var fs = new SynchronizedFileAccessor(
					Workspace,
					DORLERIAWorkspace.DefaultNotificationsFileName,
					LockDomain.Local);
				var type = PartialTypeResolver.Resolve("DORLERIA.Notifications.DORLERIANotificationStore");
				var obj = (INotificationStore)Activator.CreateInstance(type, fs);
				return obj;
			}
			catch (Exception error)
			{
				Warning(displaystate: true, "W5092-10: notification store unavailable:", error);
				return default;
			}
		}

		INotificationAcquirer ValidateNotificationAcquirer()
		{
			try
			{
				var type = PartialTypeResolver.Resolve("DORLERIA.Notifications.DORLERIANotificationAcquirer");
				var obj = (INotificationAcquirer)Activator.CreateInstance(type, Workspace);
				return obj;
			}
			catch (Exception error)
			{
				Warning(displaystate: true, "W5092-14: notification acquirer unavailable:", error);
				return default;
			}
		}

		#endregion

		#region Public

		/// <summary>
		/// Unmount the inventory.
		/// </summary>
		public Task Close()
		{
			var e = new CloseEvent();
			QueueEvent(e);
			return e.Task;
		}

		/// <summary>
		/// Mount the inventory.
		/// </summary>
		public Task<int> Mount()
		{
			var e = new MountStartEvent();
			QueueEvent(e);
			return e.Task;
		}

		#endregion

		#region Installation

		/// <summary>
		/// Installs DORLERIA builtins.
		/// </summary>
		public void Register(ISecurityContext security)
		{
			security
				= Workspace
				.Certificates.RegisterContext(security);
			// Throws when the workspace has no inventory projector. The security context is
			// registered with the certificates before this check.
			if (Workspace.TryOpenInventoryProjector() is { } fs)
			{
				var r = new InventoryInstaller(fs);
				r.Register(security);
			}
			else
			{
				throw new NotSupportedException("E4510-16: inventory unavailable.");
			}
		}

		#endregion

		#region Interface: IInventoryManager

		/// <summary>
		/// Records successfully mounted inventory table entries.
		/// </summary>
		/// <param name="centry">The registered inventory entry, provided by the caller.</param>
		/// <remarks>
		/// <para>
		/// This function dispatches the results to registered completion handlers,
		/// such as publication manager.
		/// </para>
		/// <para>
		/// Regardless of whether handlers complete the requests, ready results are registered in
		/// the unmount table for cleanup during workspace closing.  This assures proper completion of
		/// preload operations of collections.
		/// </para>
		/// </remarks>
		public void Report(ICollectionManagerEntry centry)
		{
			Trace(ShowMount,
				"R4946-02: collection " + Quote(centry.CollectionURI)
				+ " " + (centry.IsReady ? "mounted" : (centry.IsMounting ? "mounting" : "unmounted"))
				+ " at " + Quote(centry.FileName)
				+ " in state [" + State + "] ...");
			// Only ready, non-default-application collections are queued for unmounting. A
			// collection still mounting is passed to the mount manager and publications, but it is
			// not added to the unmount list.
			if (centry.IsReady && !centry.IsDefaultApplication)
			{ // Register the mount location for termination handling ...
				RegisterMount(centry.CollectionURI, centry.FileName);
			}
			MountManager.Report(centry);
			// Publications are told only once the inventory is Available. Reports that arrive
			// while Mounting or Closing reach the mount manager only.
			if (State is Available)
			{
				ReportToPublications(centry);
			}
		}

		/// <summary>
		/// Reports the mount state of a collection to the publication manager.
		/// </summary>
		/// <param name="centry">The collection entry to report.</param>
		void ReportToPublications(ICollectionManagerEntry centry)
		{
			Publications.Report(
				centry.CollectionURI,
				(centry.IsReady || centry.IsMounting) ? PublicationEventKind.Mounted : PublicationEventKind.UnMounted,
				PublicationOperations.GetReportParameters(centry.Manifest, Security));
		}

		/// <summary>
		/// Notify that inventory mount is in transition.
		/// </summary>
		public void UnMounting()
		{
			Trace(ShowMount,
				"R4841-06: unmounting ...");
		}

		/// <summary>
		/// Notify that inventory mount completed.
		/// </summary>
		public void UnMounted()
		{
			Trace(ShowMount,
				"R4841-06: unmounted ...");
			QueueEvent(new UnMountedEvent());
		}

		#endregion

		#region Events

		/// <summary>
		/// Hook for changing from one state to another.
		/// </summary>
		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			if (snew is Mounting)
			{ // Trace the mount for errors ...
				Trace(Verbose,
					"M4441-08: inventory mounting ...");
				// Services are rebuilt before the mount work starts, because the mount work uses
				// MountManager, RepositoryPreferences and Publications.
				InvalidateServices();
				// The mount runs in the background. Its outcome comes back as a queued event
				// through OnInventoryMountCompleted rather than by changing state here, so every
				// state change stays on the event queue.
				InventoryMountWork()
					.ContinueWith(OnInventoryMountCompleted);
			}
			else if (snew is Available available)
			{
				OnEnterAvailable();
			}
			else if (snew is Unavailable unavail)
			{
				Warning(displaystate: true, "W4441-10: DORLERIA workspace inventory unavailable.");
				_closepending = false;
				// Every mount caller queued while mounting is completed with the failure.
				_mountwaiters.Complete(unavail.Error);
			}
			else if (snew is Closing closing)
			{ // Start close ...
				NotificationDispatcher.RawEvent -= OnRawEvent;
				NotificationDispatcher.AppEvent -= OnAppEvent;
				if (_notificationacquire.IsValueCreated && NotificationAcquirer is { } acquirer)
					NotificationDispatcher.UnRegisterAcquirer(acquirer);
				// The returned task is not awaited. Close completion is signalled by CloseWork
				// queuing CloseCompleteEvent.
				CloseWork(closing.Previous.Entry);
			}
			else if ((snew is Initial) || (snew is Final))
			{ // Completed close ...
				// Close waiters are released both when a close returns to Initial and when a
				// disposal ends in Final.
				_closepending = false;
				_closewaiters.Complete();
			}
		}

		/// <summary>
		/// Available state hook.
		/// </summary>
		void OnEnterAvailable()
		{
			Trace(Verbose,
				"M4441-08: inventory mounted.");
			// The workspace is told the inventory is mounted before the notification handlers are
			// bound and before the mount waiters are released, so callers awaiting Mount see a
			// mounted workspace.
			Workspace.SetInventoryMounted(this);
			// Bind transmitter's event stream ...
			NotificationDispatcher.RawEvent += OnRawEvent;
			// Bind mailman's app-event stream ...
			NotificationDispatcher.AppEvent += OnAppEvent;
			// Bind the workspace's acquirer for every kind ...
			if (NotificationAcquirer is { } acquirer)
				NotificationDispatcher.RegisterAcquirer(acquirer, "*", unregister: false);
			// Release the queue ...
			_mountwaiters.Complete();
		}

		/// <summary>
		/// Process inventory mount completion/cancellation.
		/// </summary>
		void OnInventoryMountCompleted(Task<ICollectionManagerEntry> task)
		{ // Mount termination: report mount completion ...
			// A faulted task carries an AggregateException. A canceled task has no Exception, so
			// it is reported as a TaskCanceledException.
			var error = task.Exception ?? (task.IsCanceled ? new TaskCanceledException(task) : default(Exception));
			if (error != default)
			{ // Report mount failure ...
				QueueEvent(new ErrorEvent(error));
			}
			else
			{ // Report mount success ...
				QueueEvent(new MountCompleteEvent(task.Result));
			}
		}

		/// <summary>
		/// Process <see cref="MountStartEvent"/> event entry
		/// </summary>
		void ProcessMountStart(MountStartEvent e)
		{
			var queued = false;
			Exception failure = default;
			try
			{
				// Unavailable is caught here first, so an earlier failure is retried by a new
				// mount and the Unavailable branch further down is never reached.
				if ((State is Initial) || (State is Unavailable))
				{ // Queue waiter event, start mounting ...
					if (Workspace.CanInventoryBeMounted)
					{
						// The state change happens only after the event is enqueued, so entering
						// Mounting never finds an empty waiter queue.
						queued = _mountwaiters.Enqueue(e);
						SetState(new Mounting());
					}
					else
					{
						throw new InvalidOperationException(
							"E4441-05: conditions to mount inventory are not met.");
					}
				}
				else if (State is Mounting)
				{ // Queue waiter event ...
					queued = _mountwaiters.Enqueue(e);
				}
				else if (State is Available)
				{ // Complete immediately ...
				}
				else if (State is Unavailable ue)
				{
					throw new InventoryUnavailableException(
						"E4441-06: inventory is not available.",
						ue.Error);
				}
				else
				{ // Report failure to caller ...
					throw new InvalidOperationException(
						"E4441-07: cannot mount in state [" + State + "].");
				}
			}
			catch (Exception error)
			{ // Report on process mount failure ...
				failure = error;
			}
			// Complete mount if no waiters were queued ...
			if (!queued)
			{
				e.Complete(failure);
			}
		}

		/// <summary>
		/// Process <see cref="MountCompleteEvent"/> event entry
		/// </summary>
		void ProcessMountComplete(MountCompleteEvent e)
		{
			if (State is Mounting)
			{ // Complete mount ...
				var available = new Available(e.Entry);
				SetState(available);
				if (_closepending)
				{
					SetState(new Closing(available));
				}
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		void ProcessUnMounted(UnMountedEvent e)
		{
			if (!(State is Initial))
			{
				SetState(new Initial());
			}
		}

		void ProcessNotificationReceive(NotificationReceiveEvent e)
		{
			if (State is Available)
			{
				Trace(
					onlylogit: true,
					LogSeverity.Debug,
					"M5094-12: unused [NotificationReceiveEvent]");
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		void ProcessNotificationCapture(NotificationCaptureEvent e)
		{
			if (State is Available)
			{
				if (e.Info.ShouldCapture)
				{
					Notifications?.Update(e.Info);
				}
			}
			else if (State is Initial)
			{
			}
			else if (State is Final)
			{
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		void ProcessClose(CloseEvent e)
		{
			var queued = false;
			Exception failure = default;
			try
			{
				if (State is Available available)
				{
					// The waiter is queued before entering Closing, because Closing starts the
					// close work at once.
					queued = _closewaiters.Enqueue(e);
					SetState(new Closing(available));
				}
				else if (State is Mounting)
				{ // Queue waiter event ...
					// A close requested while mounting waits in the close queue. A successful
					// mount then moves on to Closing, and the waiter is released when the
					// state returns to Initial or Final.
					queued = _closewaiters.Enqueue(e);
					_closepending = true;
				}
				else if (State is Closing)
				{ // Queue waiter event ...
					queued = _closewaiters.Enqueue(e);
				}
				else
				{ // Complete immediately ...
					// After disposal the object ends in Final instead of Initial, so it cannot be
					// mounted again.
					if (WasDisposed)
					{
						SetState(new Final());
					}
					else
					{
						SetState(new Initial());
					}
				}
			}
			catch (Exception error)
			{
				failure = error;
			}
			// Complete unmount if no waiters were queued ...
			if (!queued)
			{
				e.Complete(failure);
			}
		}

		void ProcessCloseComplete(CloseCompleteEvent e)
		{
			if (State is Closing)
			{
				Trace(Verbose,
					"M4935-09: inventory closed, return to initial state.");
				SetState(new Initial());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Process error termination.
		/// </summary>
		void ProcessError(ErrorEvent e)
		{
			if (!(State is Unavailable))
			{
				// The pruned error is computed but not used: the warning and the Unavailable state
				// both receive e.Error.
				var error = (e.Error != default)
					? e.Error.PruneToSignificant()
					: new ApplicationException(
						"E4441-12: unspecified inventory error.");
				Warning(displaystate: true,
					"E4441-09: DORLERIA workspace inventory mount failed:", e.Error);
				SetState(new Unavailable(e.Error));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Standard object cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Set before queuing the close, so that a close from a non-available state ends in
			// Final.
			WasDisposed = true;
			// Disposal only queues a close. It does not wait for the unmounts to finish.
			QueueEvent(new CloseEvent());
		}

		#endregion

		void CleanupServices()
		{
			Trace(Verbose,
				"M4972-05: disposing services " + _disposal.NumberOfObjects + ":",
				_disposal.Items.ToSeparatorList("\n"));
			_disposal.Dispose();
		}

		#region NotificationEventHandler

		private void OnRawEvent(object sender, NotificationEventArgs args)
		{
		}

		private void OnAppEvent(object sender, INotificationInfo info)
		{
			Trace(Verbose,
				"M5095-06: inventory app-event " + Quote(info.Kind) + " received ...");
			QueueEvent(new NotificationCaptureEvent(info));
		}

		#endregion

		#region Mounts

		/// <summary>
		/// Load mount-tables under standard locations.
		/// </summary>
		protected MountTable LoadBasicMountFile(IFileSystemProjector fs, string pathspec)
		{
			var mounts = default(MountTable);
			// The file is opened for read and write even though it is only read, and it must
			// already exist.
			using (var s = fs.OpenFile(pathspec, FileMode.Open, FileAccess.ReadWrite))
			{
				mounts = new MountTableSerializer().Load(s);
			}
			return mounts;
		}

		/// <summary>
		/// Load mount-tables under standard locations.
		/// </summary>
		protected MountTable[] LoadBasicMountTables(ICollectionManagerEntry inventry)
		{
			string[] names = {
				DORLERIAWorkspace.DefaultMountFileName,
			};
			var mounttables = new List<MountTable>();
			// A missing namespace ends the mount with an error, while a script that fails to load
			// only gives a warning and is skipped.
			var fs = inventry.FS?.IO
				?? throw new ArgumentException(
					"E4497-01: inventory namespace required.");
			foreach (var name in names)
			{
				var pathspec = new[] { "mount", name };
				var path = pathspec.ToPath();
				if (fs.Exists(pathspec))
				{
					Trace(Verbose,
						"M4351-06: mount script " + Quote(path) + " loading ...");
					try
					{
						mounttables.Add(LoadBasicMountFile(inventry.FS, path));
					}
					catch (Exception error)
					{
						Warning(displaystate: true,
							"W4351-05: mount script " + Quote(path) + " loading failed:", error);
					}
				}
			}
			return mounttables.ToArray();
		}

		/// <summary>
		/// Compose the final mount-table from all sources
		/// </summary>
		private async Task<MountTable> LoadMountTable()
		{
			var query = new MountTableQuery()
			{
				AutoMountOnly = true,
			};
			var result = default(MountTable);
			try
			{
				var records = await MountManager.ReadMountRecords(query);
				result = new MountTable(records);
			}
			catch (Exception err)
			{
				// A failed read of the stored records yields an empty table, so the file-based
				// mount tables still load.
				err = err.PruneToSignificant();
				Warning(displaystate: true,
					"E4935-11: mount manager request failed: " + err.Message,
					err);
				result = new MountTable();
			}
			return result;
		}

		/// <summary>
		/// Readies inventory collections for automatic mounting.
		/// </summary>
		async Task InstallMountTables(ICollectionManagerEntry entry)
		{
			var mtables = LoadBasicMountTables(entry);
			// The stored auto-mount records are appended to the file-based tables, and empty
			// tables are dropped. For example, a file table with 3 records plus a stored table
			// with 0 records gives 1 table and 3 records.
			mtables = mtables
				.Append(await LoadMountTable())
				.Where(t => 0 < t.Count)
				.ToArray();
			Trace(ShowMount,
				"M4935-02"
				+ ": mounting "
				+ mtables.Sum(t => t.Count)
				+ " record(s) from "
				+ mtables.Length
				+ " table(s) ...");
			var mounts = await Workspace.Mount(mtables);
			RegisterMountResult(mounts);
		}

		/// <summary>
		/// Register the mount location for unmounting on close.
		/// </summary>
		void RegisterMount(string colluri, string mountpath)
		{
			var added = default(bool);
			lock (_syncroot)
			{
				// OrderedSet ignores a path that is already listed, so a duplicate registration is
				// traced only once and keeps its original position in the order.
				added = _unmountlist.Add(mountpath);
			}
			if (added)
			{
				Trace(ShowMount,
					"M4946-03: collection " + Quote(colluri) + " scheduled for unmounting.");
			}
		}

		/// <summary>
		/// Register the mount locations in the unmount list and report changes.
		/// </summary>
		void RegisterMountResult(params MountTableResult[] results)
		{
			foreach (var mr in results)
			{
				RegisterMount(mr.CollectionURI, mr.MountPath);
			}
			MountManager.Report(results);
		}

		#endregion

		#region Work

		/// <summary>
		/// Inventory mount work.
		/// </summary>
		async Task<ICollectionManagerEntry> InventoryMountWork()
		{
			var workspaceselector = Selector;
			Trace(Verbose,
				"M4376-14: ++++ MOUNT INVENTORY +++++");
			// Both the repository and the security context must exist before the workspace URI and
			// mount parameters are built from them.
			if (Repository == default)
			{
				throw new InvalidOperationException(
					"E4375-14: default repository required.");
			}
			if (Security == default)
			{
				throw new InvalidOperationException(
					"E4375-15: default security required.");
			}
			var colluri = DORLERIAWorkspace.BuildWorkspaceURI(Security, workspaceselector);
			var mp = new CollectionMountParameters()
			{
				CreateIf = true,
				MountPath = "@",
				Security = Security,
				ConnectionString = Workspace.DefaultConnectionString,
				// Inventory repository must to be the platform repository ...
				Repositories = new[] { Repository.Location }.OfType<string>().ToList(),
			};
			var entry = await Workspace.Mount(colluri, mp);
			if (!entry.IsInventory)
			{ // inventory.app-spacified collection expects inventory flag ...
				Warning(displaystate: true,
					"M4376-02: inventory collection flag expected.");
			}
			Trace(Verbose,
				"M4375-16: inventory " + Quote(entry.CollectionURI) + " mounted.");
			Trace(Verbose,
				"M4999-05: install user and default groups ...");
			// The installation order matters: groups and security first, then repository
			// preferences, which the mount tables rely on for repository lookup, then the mount
			// tables, then the cache.
			InstallInventory(entry);
			Trace(Verbose,
				"M4936-06: install repository preferences ...");
			await InstallRepositoryPreferences();
			Trace(Verbose,
				"M4936-06: install mount-tables ...");
			await InstallMountTables(entry);
			Trace(Verbose,
				"M4936-06: install publication-cache ...");
			await InstallPublicationCache();
			Trace(Verbose,
				"M4376-14: ----- MOUNT INVENTORY -----");
			return entry;
		}

		/// <summary>
		/// Transfer trust information to the workspace.
		/// </summary>
		async Task InstallTrust()
		{
			try
			{ // Transfer trust to the workspace ...
				var mentry = await Workspace
					.ManifestCache
					.GetContactEntry(Security.UserName);
				Workspace
					.Trust
					.Register(mentry);
			}
			catch (Exception err)
			{
				Warning(displaystate: true,
					"W5001-08: @InstallTrust failed: " + err.Message,
					err);
			}
		}

		#endregion

		#region Settings

		/// <summary>
		/// Configures the repository preferences manager based on the platform preferences.
		/// </summary>
		async Task InstallRepositoryPreferences()
		{
			try
			{
				Workspace.Repositories.Enlist(Repository);
				var status = await Workspace
					.Repositories
					.GetMonitorStatus(Repository);
				await RepositoryPreferences
					.Update(status);
				var record = await RepositoryPreferences
					.GetSettings(Repository);
				// A priority below 1 counts as unset and is replaced by this default.
				const int defRepoSearchPriority = 999;
				if (record.SearchPriority < 1)
				{
					await RepositoryPreferences
						.SetSearchPriority(Repository, defRepoSearchPriority);
					Trace(Verbose,
						"M4935-20: search priority adjusted for "
						+ Quote(Repository.Location)
						+ ".");
				}
				// Repositories from all stored preferences are enlisted, including any that Lookup
				// does not resolve.
				Workspace.Repositories.Enlist(await LookupRepositoryLocators());
			}
			catch (Exception err)
			{
				Warning(
					displaystate: true,
					"E4948-12: repository preferences installation error, ignored: " + err.Message,
					err);
			}
		}

		/// <summary>
		/// Locate repositories in the repository preferences.
		/// </summary>
		async Task<IRepositoryLocator[]> LookupRepositoryLocators()
		{
			var all = await RepositoryPreferences.GetSettings();
			var result = all
				.Select(r => RepositoryManager.Lookup(r.Location))
				.ToArray();
			return result;
		}

		#endregion

		#region Publications

		/// <summary>
		/// Adds default "private" publications for this user.
		/// </summary>
		async Task InstallPublicationCache()
		{
			// Mount the important invariants ...
			var mp = new CollectionMountParameters()
			{
				CreateIf = true,
				MountPath = "~",
				Security = Security,
				IsHidden = true
			};
			var entry = await Workspace.Mount("dorleria:builtin:publication-cache", mp);
			// The cache is registered by mount path, not by the URI, so it is unmounted with the
			// other collections on close.
			RegisterMount("dorleria:builtin:publication-cache", mp.MountPath);
		}

		#endregion

		#region CloseWork

		/// <summary>
		/// 'Unmount' all collections tagged as automount.
		/// </summary>
		async Task CloseWork(ICollectionManagerEntry entry)
		{
			Trace(ShowMount,
				"M4946-08: dispose services ...");
			// Services are disposed before any unmount happens, so during close the Lazy service
			// properties return objects that have already been disposed.
			CleanupServices();
			// Unmount the registered mounts in reverse order ...
			try
			{
				var mplist = default(string[]);
				lock (_syncroot)
				{
					// Snapshot the unmount list under the lock, in reverse registration order, so
					// collections mounted later (mount tables, publication cache) are unmounted
					// before earlier ones; RegisterMount may still add entries while the unmount
					// tasks run, and those are not in this snapshot.
					mplist = _unmountlist.Reverse().ToArray();
				}
				var tasks = mplist
					.Select(e => Workspace.UnMount(e))
					.ToArray();
				Trace(ShowMount,
					"M4842-20: inventory unmounting " + tasks.Length + " collection(s) ...",
					mplist.ToDebugString());
				// Each unmount task reports success as a bool. A false result only raises the
				// warning, while an exception skips the count and lands in the catch below.
				var countunmount = (await Task.WhenAll(tasks)).Count(b => b);
				if (!(countunmount == tasks.Length))
				{
					Warning(displaystate: true,
						"W5110-03: inventory could not unmount all collections.");
				}
			}
			catch (Exception err)
			{ // Note this as a notification ...
				var error = err.PruneToSignificant();
				Warning(displaystate: true,
					"W4842-21: inventory unmount failed: " + error.Message, error);
			}

			// Shutdown infrastructure collections ...
			try
			{
				Trace(ShowMount,
					"M4946-06: unmounting inventory ...");
				// The inventory itself is unmounted last, after the collections registered during
				// its lifetime.
				await Workspace.UnMount(entry);
			}
			catch (Exception err)
			{ // Note this as a notification ...
				var error = err.PruneToSignificant();
				Warning(displaystate: true,
					"W4946-05: inventory unmount failed: " + error.Message, error);
			}
			// Trigger completion ...
			QueueEvent(new CloseCompleteEvent());
		}

		#endregion

		/// <summary>
		/// Install inventory objects: default groups and the entry's security.
		/// </summary>
		void InstallInventory(ICollectionManagerEntry entry)
		{
			var inst = new InventoryInstaller(entry.FS);
			inst.RegisterDefaultGroups();
			// Default groups are registered before the entry's own security.
			inst.Register(entry.Security);
		}
	}
}
