/*
 * Implements the user's workspace as a collection manager driven by queued events and states. It
 * creates an inventory manager lazily and exposes a task that completes when that inventory
 * reports it is mounted. Whenever the inventory is invalidated, it swaps in a fresh manager and
 * task. Mount notifications keep a mount table file in the inventory collection up to date and
 * report other collections to the inventory. Closing moves Ready to Closing and runs the close
 * work on its own thread; when a completion event arrives, the workspace returns to Ready or goes
 * on to disposal. Extensions are created per type on first request and disposed at close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Security.Context;

using Common;
using Common.Stateful;

using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Collections.Data;
using DORLERIA.Collections.Inventory;
using DORLERIA.Contacts;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Messages;
using DORLERIA.Notifications;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Serialization;
using DORLERIA.Security;
using DORLERIA.Streams;

namespace DORLERIA.Collections
{
    public partial class DORLERIAWorkspace : CollectionManager, IWorkspace, IWorkspaceServices
    {
        #region Public Properties

        /// <summary>
        /// Get/Set the application host URI.
        /// </summary>
        public string ApplicationHostURI { get; set; }

        /// <summary>
        /// True if the inventory can be mounted.
        /// The pre-conditions are an available identity
        /// and an available selected repository.
        /// </summary>
        public bool CanInventoryBeMounted => GetCanInventoryBeMounted();

        /// <summary>
        /// Get/Set the default connection string for online activity.
        /// </summary>
        public string DefaultConnectionString { get; set; }

        /// <summary>
        /// True to enable auto-mounting of inventory (when mode allows).
        /// </summary>
        public bool EnableAutoMount
        {
            get => _enableautomount;
            // Routing through SetEnableAutoMount means turning this on can start a mount
            // immediately when the preconditions already hold.
            set => SetEnableAutoMount(value);
        }

        /// <summary>
        /// Ask to be notified when inventory is complete.
        /// If already complete then a completed task is returned.
        /// True if inventory became ready; false if inventory was lost.
        /// </summary>
        public Task<int> InventoryReady => _inventoryready.Task;

        /// <summary>
        /// True if the inventory collection is mounted and available for activity.
        /// </summary>
        public bool IsInventoryMounted => this.Inventory.IsAvailable;

        /// <summary>
        /// True if the inventor collection has been mounted and is ready.
        /// This also includes the case where the inventory failed.
        /// </summary>
        public bool IsInventoryAvailable => _inventoryready.Task.IsCompleted;

        /// <summary>
        /// Get inventory manager instance for status or null if unavailable.
        /// </summary>
        public IInventoryManager Inventory => _inventory.Value;

        /// <summary>
        /// Get the message spooler for this workspace.
        /// </summary>
        public override IMessageSpooler Messages => GetExtension<IMessageSpooler>(
            (c) => new MessageSpooler(c));

        /// <summary>
        /// Get/Set the selector used to obtain the workspace.
        /// </summary>
        public string Selector { get; set; }

        /// <summary>
        /// Get/Set the symbolic workspace key;
        /// </summary>
        public string WorkspaceKey { get; set; }

        #endregion
        #region Events

        /// <summary>
        /// Use informed when inventory state changes.
        /// </summary>
        public event InventoryStatusEventHandler InventoryStatusChanged;

        #endregion
        #region Constructors

        public DORLERIAWorkspace()
        {
            _extensions = new Dictionary<Type, Object>();
            _inventoryready = new TaskCompletionSource<int>();
            _closewaiters = new WaitableEventQueue<CloseEvent>();
            // InvalidateInventory faults and replaces the completion source created just above and
            // installs the lazy manager; the three handlers route close, close-complete and
            // inventory-ready events to this class.
            InvalidateInventory();
            AddHandler<CloseEvent>(ProcessClose);
            AddHandler<CloseCompleteEvent>(ProcessCloseComplete);
            AddHandler<InventoryReadyEvent>(ProcessInventoryReady);
        }

        #endregion
        #region Pseudo Properties

        /// <summary>
        /// Mount-table tracing follows the general Verbose switch.
        /// </summary>
        protected bool ShowMountTable => Verbose;

        #endregion
        #region Public Methods

        /// <summary>
        /// Build a symbolic workspace URI.
        /// </summary>
        /// <param name="security">A valid security context.</param>
        /// <param name="selector">An optional alternate workspace selector.</param>
        /// <returns></returns>
        public static string BuildWorkspaceURI(ISecurityContext security, string selector = null)
        {
            // Without a selector the URI ends in "0"; for example, user "amy" gives
            // "quasadex:workspace:amy:0".
            selector = selector ?? "0";
            return "quasadex:workspace:" + security.UserName + ":" + selector;
        }

        /// <summary>
        /// Mount the inventory collection in preparation for use.
        /// </summary>
        /// <returns>
        /// A task that provides process completion.  If an error
        /// occurs then this task will fault.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// If the workspace is not in a proper state to mount. This usually
        /// occurs when there is no active repository or no identity available.
        /// </exception>
        public Task Mount() => Inventory.Mount();

        /// <summary>
        /// Register some manifest object (resource) on the
        /// inventory collection.
        /// </summary>
        /// <param name="argument">The registration argument.</param>
        /// <returns>A task that completes when registration is complete.</returns>
        public async Task Register(object argument)
        {
            // Only ISecurityContext arguments are accepted, and each yields one installation task
            // that runs on the thread pool.
            List<Task> todos = new List<Task>();
            IFileSystemProjector inventory = null; 
            // Checked before the argument is examined, so a missing inventory is reported ahead of
            // a bad argument; because the method is async, every exception here surfaces through
            // the returned task.
            if ((inventory = TryOpenInventoryProjector()) == null)
            {
                throw new InvalidOperationException("E4378-16: inventory unavailable.");
            }
            switch (argument)
            {
                case ISecurityContext n:
                {
                    todos.Add(Task.Factory.StartNew(() => InstallToInventory(n)));
                }
                break;
                case null:
                {
                    throw new ArgumentException("E4378-15: registration argument was missing.");
                }
                default:
                {
                    throw new ArgumentException("E4378-15: registration argument [" + argument.GetType().FullName + "] was not accepted.");
                }
            }
           await Task.WhenAll(todos.ToArray());
        }

        /// <summary>
        /// Get an extension of the collection manager on first use.
        /// </summary>
        /// <typeparam name="T">The extension type.</typeparam>
        /// <param name="factory">Create the extension on first use.</param>
        /// <returns></returns>
        public T GetExtension<T>(Func<ICollectionManager, T> factory = null)
        {
            T extension;
            object content;
            var type = typeof(T);
            // Lookup and creation happen under one lock, so concurrent first requests for the same
            // type run the factory only once.
            lock (_extensions)
            {
                if (!_extensions.TryGetValue(type, out content))
                {
                    if (factory != null)
                    {
                        content = factory(this);
                        _extensions.Add(type, content);
                    }
                }
                // Without a factory, a missing type leaves content null, which casts to null for a
                // reference type T.
                extension = (T)content;
            }
            return extension;
        }

        T IWorkspaceServices.GetExtension<T>(Func<ICollectionManagerBase, T> factory)
        {
            // Adapts the interface's factory to the concrete overload, so both entry points share
            // the same per-type cache.
            return GetExtension(new Func<ICollectionManager, T>((c) => factory(c)));
        }

        /// <summary>
        /// Close the workspace.
        /// </summary>
        public Task Close()
        {
            // The task completes when ProcessClose or the close waiters complete the event; for a
            // Ready workspace, that is after the whole close cycle has returned it to Ready.
            return QueueEvent(new CloseEvent()).Task;
        }

        #endregion
        #region Private State

        /// <summary>
        /// Backs Inventory; the manager is built on first access through ValidateInventory, so
        /// reads such as IsInventoryMounted can create one, and InvalidateInventory replaces the
        /// whole Lazy.
        /// </summary>
        private Lazy<IInventoryManager> _inventory;
        /// <summary>
        /// Backs InventoryReady and IsInventoryAvailable; it is replaced on invalidation, so a task
        /// fetched earlier faults with ObjectDisposedException instead of completing, and callers
        /// need to fetch it again.
        /// </summary>
        private TaskCompletionSource<int> _inventoryready;
        /// <summary>
        /// Close events waiting for the current close cycle; they are released when the workspace
        /// re-enters Ready.
        /// </summary>
        private WaitableEventQueue<CloseEvent> _closewaiters;
        /// <summary>
        /// Once set by TryTriggerAutoMount, further calls there return without mounting.
        /// </summary>
        private bool _automountattempted;
        private bool _enableautomount;
        /// <summary>
        /// One instance per requested type, guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<Type, Object> _extensions;
        internal const int DefaultHomeSearchPriority = 999;

        internal static readonly string DefaultMountFileName = "mount-default.txt";
        /// <summary>
        /// These paths start with the same @ root that TryOpenInventoryProjector opens.
        /// </summary>
        internal static readonly string DefaultMountTableFileName = "@/mount/mount-table.xml";
        internal static readonly string DefaultRepositorySettingsFileName = "@/mount/repository-preferences.xml";
        internal static readonly string DefaultNotificationsFileName = "@/messages/notifications.xml";
        internal static readonly string DefaultPublicationStoreFileName = "@/messages/publications.xml";
        #endregion
        #region Event Handlers

        protected override void OnDefaultSecurityChanged()
        {
            base.OnDefaultSecurityChanged();
            // A change to either security or repository may complete the mount preconditions, so
            // both hooks retry auto-mount.
            TryTriggerAutoMount();
        }

        protected override void OnDefaultRepositoryChanged()
        {
            base.OnDefaultRepositoryChanged();
            TryTriggerAutoMount();
        }

        protected override void OnMountCompleted(ICollectionManagerEntry entry)
        {
            base.OnMountCompleted(entry);
            if (entry.IsInventory)
            {
                // The inventory entry has to arrive with a file system projector.
                Check(entry.FS != null);
            }
            // Persistent collections are recorded in the mount table except while the inventory
            // itself is mounting; reading Inventory here creates the manager if needed.
            if (entry.IsPersistent && !Inventory.IsMounting)
            {
                Trace(this.ShowMountTable, $"W4350-10: collection mount persisting {entry.FileName.Quote()} ...");
                IFileSystemProjector inventory = null;
                if ((inventory = TryOpenInventoryProjector()) == null)
                {
                    Warning(true, $"E4351-03: inventory collection was not found, ignored.");
                }
                else
                {
                    MountTableUpdate(inventory, entry);
                }
            }
            // A default application activates only when its manifest template is Application;
            // otherwise a warning is logged.
            if (entry.IsDefaultApplication)
            {
                if (entry.Manifest.Template == ManifestKind.Application)
                {
                    Trace(Verbose, $"W4424-12: application {entry.Manifest.DisplayName.Quote()} activate ...");
                    QueueEvent(new ApplicationActivateEvent(entry.PresentationPath));
                }
                else
                {
                    Warning(true, $"W4424-15: application manifest not available, application NOT enabled.");
                }
            }
            // IsValueCreated is tested instead of Inventory so that reporting never creates a
            // manager; neither the inventory nor the default application is reported.
            if (!entry.IsInventory && _inventory.IsValueCreated  && !entry.IsDefaultApplication)
            {
                Inventory.Report(entry);
            }
        }

        protected override void OnUnMountBefore(ICollectionManagerEntry entry)
        {
            base.OnUnMountBefore(entry);
        }

        protected override void OnUnMountCompleted(ICollectionManagerEntry entry)
        {
            base.OnUnMountCompleted(entry);
            // Unmounting the inventory discards its manager; other persistent entries marked for
            // deletion are removed from the mount table.
            if (entry.IsInventory)
            {
                OnInventoryUnMounted();
            }
            else if (entry.IsPersistent && entry.IsDeletePending)
            {
                IFileSystemProjector inventory = null;
                if ((inventory = TryOpenInventoryProjector()) != null)
                {
                    Trace(this.ShowMountTable, $"R4521-12: remove collection from mount-table ...");
                    MountTableUpdate(inventory, entry, @remove: true);
                }
            }
            // Unlike the mount hook, IsInventoryMounted reads Inventory and so creates a manager
            // if none exists.
            if (!entry.IsInventory && IsInventoryMounted)
            {
                Inventory.Report(entry);
            }
        }

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // Closing derives from Ready, so it is tested first; CloseWork gets its own thread so
            // that the event thread stays free while CloseWork blocks on the inventory and later
            // queues its completion event.
            if (snew is Closing)
            {
                (new Thread(CloseWork)).Start();
            }
            else if (snew is Ready)
            {
                // Reaching Ready, including the return from Closing, releases every waiting close
                // event.
                _closewaiters.Complete(null);
            }
        }
        
        private void ProcessInventoryReady(InventoryReadyEvent e)
        {
            OnInventoryMounted(e.Entry);
        }

        private void ProcessClose(CloseEvent e)
        {
            bool enqueued = false;
            // The extra Closing test is needed because Closing is a Ready subtype; only a plain
            // Ready workspace starts a new close cycle.
            if (State is Ready && !(State is Closing))
            {
                enqueued = EnqueueClose(e);
                SetState(new Closing());
            }
            else if (State is Closing || State is Disposing)
            {
                // A close already in progress just gains another waiter.
                enqueued = EnqueueClose(e);
            }
            else if (State is Initial)
            {
                // A workspace that never started goes straight to Final, and the event is
                // completed at once below.
                SetState(new Final());
            }
            else if (State is Final)
            {
                // Ignore close operation on 'final'
            }
            // Any state not handled above, and any waiter queue that refuses the event, completes
            // the caller immediately.
            if (!enqueued)
            {
                e.Complete(null);
            }
        }

        private void ProcessCloseComplete(CloseCompleteEvent e)
        {
            // Only a close in progress is finished here: the inventory is reset and listeners hear
            // Closed. The workspace then either proceeds to disposal or goes back to Ready, which
            // releases the close waiters.
            if (State is Closing)
            {
                // both inventory and extensions are closed - complete transition to closed/disposed state
                InvalidateInventory();
                TriggerInventoryStatus(InventoryStatus.Closed); // will cause many mounts to clear if listening
                if (WasDisposed) this.QueueEvent(new DisposeEvent());
                else SetState(new Ready());
            }
            else if (State is Initial)
            {
                // Ignore ...
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        #endregion
        #region (Protected) Helpers

        protected override void Dispose(bool disposing)
        {
            // Setting WasDisposed first makes EnqueueClose use the dispose waiters and makes
            // ProcessCloseComplete queue a DisposeEvent instead of returning to Ready.
            WasDisposed = true;
            var closing = QueueEvent(new CloseEvent());
            // Waiting on the event-processing thread would block the thread that has to handle the
            // close, so the wait happens only when called from another thread.
            if (!IsProcessing)
            {
                closing.Wait();
            }
        }

        /// <summary>
        /// Close all workspace extensions.
        /// </summary>
        private void CloseExtensions()
        {
            List<object> work;
            lock (_extensions)
            {
                // The table is copied and cleared under the lock, and the extensions are disposed
                // outside it, so Dispose cannot deadlock against GetExtension; a later
                // GetExtension with a factory creates a new instance.
                work = _extensions.Values.ToList();
                _extensions.Clear();
            }
            foreach (var extension in work) CloseExtensions(extension);
        }

        /// <summary>
        /// Close an individual extension.
        /// Log and otherwise ignore any error.
        /// </summary>
        /// <param name="extension">The extension to close.</param>
        private void CloseExtensions(object extension)
        {
            try
            {
                // Extensions that are not IDisposable are only traced; a failure is logged, so the
                // remaining extensions still close.
                Trace(this.Verbose, $"M4842-04: extension [{extension}] closing ...");
                (extension as IDisposable)?.Dispose();
                Trace(this.Verbose, $"M4842-04: extension [{extension}] closed.");
            }
            catch (Exception error)
            {
                Warning(true, $"W4605-03: extension [{extension}] failed to close: {error.Message}", error);
            }
        }

        private void InvalidateInventory()
        {
            // Disposes the old manager only if it was created, and faults a pending ready task so
            // its awaiters are released.
            CleanupInventory();
            Trace(Verbose, $"M4935-07: invalidating inventory ...");
            // The next Inventory access builds a new manager with the Selector current at that
            // time.
            _inventory = new Lazy<IInventoryManager>(ValidateInventory);
            _inventoryready  = new TaskCompletionSource<int>();
        }

        private IInventoryManager ValidateInventory()
        {
            Trace(Verbose, $"M4841-10: creating inventory manager ...", Log.GetStackTrace());
            return new InventoryManager(this, Selector);
        }

        private void CleanupInventory()
        {
            // Checking IsValueCreated avoids creating a manager just to dispose it; the null check
            // covers the first call from the constructor.
            if (_inventory?.IsValueCreated ?? false)
            {
                _inventory.Value.Dispose();
            }
            if (_inventoryready != null && !_inventoryready.Task.IsCompleted)
            {
                // TrySetException leaves an already completed task untouched.
                _inventoryready.TrySetException(new ObjectDisposedException("inventory"));
            }
        }

        /// <summary>
        /// Install a security context into the inventory collection.
        /// </summary>
        private void InstallToInventory(ISecurityContext security)
        {
            // Runs on a pool thread started by Register; the projector is looked up again because
            // the inventory may have been unmounted since Register checked it.
            var inventoryfs = TryOpenInventoryProjector();
            if (inventoryfs != null)
            {
                var installer = new InventoryInstaller(inventoryfs);
                installer.Register(security); 
            }
            else
            {
                throw new NotSupportedException("E4496-24: inventory unavailable.");
            }
        }

        private bool GetCanInventoryBeMounted()
        {
            // Mounting needs both a default repository and a default security context.
            return DefaultRepository != null && DefaultSecurity != null;
        }

        private void TryTriggerAutoMount()
        {
            // Example: with auto-mount enabled, setting the security context first does nothing
            // while no repository is set; the later repository change satisfies both conditions
            // and starts the single mount.
            if (this.CanInventoryBeMounted && this.EnableAutoMount && !_automountattempted)
            {
                _automountattempted = true;
                Trace(Verbose, $"M4428-10: inventory attempting auto-mount ...");
                // The continuation only logs the outcome, so an auto-mount failure never reaches a
                // caller.
                Mount().ContinueWith(t =>
                {
                    Exception error = t.Exception;
                    if (error != null)
                    {
                        error = error.PruneToSignificant();
                        Warning(true, $"W4428-10: inventory auto-mount failed: {error.Message}", error);
                    }
                    else Trace(Verbose, $"W4428-10: inventory auto-mount completed.");
                });
            }
        }

        private void SetEnableAutoMount(bool value)
        {
            // Only a real change retries, so assigning the same value twice does nothing.
            if (_enableautomount != value)
            {
                _enableautomount = value;
                TryTriggerAutoMount();
            }
        }

        /// <summary>
        /// Called when the inventory is mounted and available.
        /// </summary>
        private void OnInventoryMounted(ICollectionManagerEntry inventry)
        {
            Trace(Verbose, $"M4441-11: inventory collection mounted.");
            // InventoryReady completes with 0 before listeners hear Ready, so status handlers
            // already see a completed task.
            _inventoryready.SetResult(0);
            TriggerInventoryStatus(InventoryStatus.Ready);
        }

        /// <summary>
        /// called when the inventory about to be dismounted.
        /// </summary>
        private void OnInventoryUnMountBefore(ICollectionManagerEntry inventry)
        {
        }

        /// <summary>
        /// called when the inventory has been removed from the mount table.
        /// </summary>
        private void OnInventoryUnMounted()
        {
            // The old manager is told first; InvalidateInventory then disposes it and installs a
            // fresh lazy one before Closed is broadcast.
            Inventory.UnMounted();
            Trace(Verbose, $"R4525-12: inventory unmounted.");
            InvalidateInventory();
            TriggerInventoryStatus(InventoryStatus.Closed);
        }

        private void TriggerInventoryStatus(InventoryStatus scode)
        {
            // Handlers run synchronously on whichever thread reports the status change.
            if (InventoryStatusChanged != null)
            {
                var eargs = new InventoryStatusEventArgs(scode);
                InventoryStatusChanged(this, eargs);
            }
        }

        internal IFileSystemProjector TryOpenInventoryProjector()
        {
            IFileSystemProjector fs = null;
            // The inventory collection is opened at the @ namespace root; a null entry means it is
            // not mounted yet.
            var entry = OpenCollection(new string[] { "@" }, false);
            if (entry != null) fs = entry.FS;
            // else collection not mounted yet
            return fs;
        }

        /// <summary>
        /// Close the inventory collection, purging any inventory records
        /// along the way.
        /// </summary>
        private async Task CloseInventory()
        {
            try
            {
                Trace(Verbose, $"M4842-16: inventory closing ...");
                // Listeners hear Closing before the inventory closes; any failure is logged and
                // swallowed, so CloseWork still goes on to queue its completion.
                TriggerInventoryStatus(InventoryStatus.Closing);
                await Inventory.Close();
                Trace(Verbose, $"M4842-16: inventory closed.");
            }
            catch (Exception error)
            {
                error = error.PruneToSignificant();
                Warning(true, $"W4842-17: inventory closing failed: {error.Message}", error);
            }
        }

        /// <summary>
        /// Called when inventory is processing is mounted and ready.
        /// </summary>
        internal void SetInventoryMounted(InventoryManager inventory)
        {
            // A manager already replaced by InvalidateInventory is ignored, so a late report from
            // a discarded inventory cannot complete the new ready task; queuing moves the handling
            // onto the event thread.
            if (_inventory.IsValueCreated && _inventory.Value == inventory)
            {
                QueueEvent(new InventoryReadyEvent(inventory.Entry));
            }
        }

        protected override object OnGetService(Type stype)
        {
            object service = null;
            // IsInventoryAvailable is true once the ready task has completed in any way; unknown
            // types and null inventory properties fall through to the base class.
            if (IsInventoryAvailable)
            {
                if (stype == typeof(IInventoryManager))
                {
                    service = Inventory;
                }
                else if (stype == typeof(IRepositoryPreferences))
                {
                    service = Inventory.RepositoryPreferences;
                }
                else if (stype == typeof(IMountManager))
                {
                    service = Inventory.MountManager;
                }
                else if (stype == typeof(IContactManager))
                {
                    service = Inventory.ContactManager;
                }
                else if (stype == typeof(IPostingManager))
                {
                    service = Inventory.Postings;
                }
                else if (stype == typeof(IDashboardManager))
                {
                    service = Inventory.Dashboard;
                }
                else if (stype == typeof(INotificationStore))
                {
                    service = Inventory.Notifications;
                }
                else if (stype == typeof(IPublicationManager))
                {
                    service = Inventory.Publications;
                }
                else
                {
                    // ignore others
                }
            }
            if (service == null)
            {
                service = base.OnGetService(stype);
            }
            return service;
        }

        private IRepositoryPreferences CreateRepositoryPreferencesManager()
        {
            IRepositoryPreferences preferences;
            // Returns null until the inventory is available; otherwise the preferences file is
            // reached through a synchronized accessor.
            if (IsInventoryAvailable)
            {
                var fs = new SynchronizedFileAccessor(this, DefaultRepositorySettingsFileName, LockDomain.Local, null, null, false);
                preferences = new RepositoryPreferencesManager(fs);
                Trace(Verbose, $"M4841-13: repository preferences manager created.");
            }
            else
            {
                preferences = null;
            }
            return preferences;
        }


        /// <summary>
        /// Update the mount table with the specified ICollectionManagerEntry.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="entry"></param>
        /// <param name="remove"></param>
        protected void MountTableUpdate(IFileSystemProjector fs, ICollectionManagerEntry entry, bool @remove = false)
        {
            Stream sink;
            MountTableSerializer serializer = new MountTableSerializer();
            // The mount file sits in the inventory's mount folder under DefaultMountFileName.
            var filename = new string[] { "mount", DefaultMountFileName }.ToPath();
            try
            {
                Trace(ShowMountTable, $"M4376-11: mount-table write to {(fs.CollectionName + "/" + filename).Quote()} ...");
                // OpenOrCreate lets the first update start from an empty file.
                using (sink = fs.OpenFile(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    var table = serializer.Load(sink);
                    // Insert adds the entry's record; removal matches by the entry's file name.
                    if (!@remove) table.Insert(MountTableRecordFromEntry(entry));
                    else table.Remove(entry.FileName);
                    // Truncating and rewinding before saving keeps a shorter table from leaving
                    // bytes of the old one at the end of the file.
                    sink.SetLength(0);
                    sink.Seek(0, SeekOrigin.Begin);
                    serializer.Save(table, sink);
                }
                Trace(ShowMountTable, $"M4376-11: mount-table write successful.");
            }
            catch (Exception error)
            {
                // Write errors are logged and not rethrown, so mount and unmount processing
                // continue.
                Warning(true, $"M4376-13: mount-table write error: {error.Message}", error);
            }
        }

        protected DORLERIA.Collections.Data.MountTableRecord MountTableRecordFromEntry(ICollectionManagerEntry entry)
        {
            var record = new MountTableRecord();
            record.CollectionURI = entry.CollectionURI;
            record.MountPath = entry.PresentationPath.ToRootedPath();
            // Repositories are filled from the replication status, one URI per publication;
            // without replication, the list is left unset.
            var replication = entry.Replication;
            if (replication != null)
            {
                var status = replication.GetReplicationStatus();
                record.Repositories = status.Publications.Select((p) => p.RepositoryURI).ToList();
            }
            return record;
        }


        #endregion

        #region States

        /// <summary>
        /// Deriving from Ready means every "State is Ready" test also matches a closing workspace,
        /// which is why ProcessClose tests Closing explicitly.
        /// </summary>
        private class Closing : Ready
        {
            public Closing()
            {
            }
        }

        #endregion
    }
}
