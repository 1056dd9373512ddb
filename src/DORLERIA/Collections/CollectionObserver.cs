namespace DORLERIA.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;
    using Common.Stateful;
    using DORLERIA.Changes;
    using DORLERIA.Extensions;
    using DORLERIA.Namespaces;

    /// <summary>
    /// Collection observer implements observer state pattern.
    /// </summary>
    public class CollectionObserver : StatefulObject
    {
        #region Management

        /// <summary>
        /// Gets collection manager.
        /// </summary>
        public ICollectionManager Collections { get; }
        
        /// <summary>
        /// Create instance of collection observer.
        /// </summary>
        /// <param name="collections">Collection manager.</param>
        public CollectionObserver(ICollectionManager collections)
            : base()
        {
            Collections = collections;
            _tree = new Tree<NotifyEntry>();
            AddHandler<NotifyEvent>(this.ProcessNotify);
            Collections.CollectionChanged += OnCollectionChanged;
        }

        #endregion

        #region Monitoring

        /// <summary>
        /// Collection changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnCollectionChanged(object sender, NamespaceEventArgs e)
        {
            // A set collects each watched entry once even when several changes in the set touch
            // the same path.
            var notifies = new HashSet<NotifyEntry>();
            // The tree is read under its lock, but events are queued after the lock is released so
            // handlers never run while it is held.
            lock (_tree)
            {
                e.ChangeSet.Filter((c) =>
                {
                    var entry = _tree.Get(c.Path);
                    if (entry != null)
                    {
                        notifies.Add(entry);
                    }
                    // The filter is used only to visit each change; returning true keeps every
                    // change.
                    return true;
                }, false);
            }

            foreach (var ne in notifies)
            {
                // ReportChange returns null while an earlier event for the entry is still pending,
                // so bursts of changes collapse into one notification.
                var evt = ne.ReportChange();
                if (evt != null)
                {
                    QueueEvent(evt);
                }
            }
        }

        /// <summary>
        /// Set handler upon provided path.
        /// </summary>
        /// <param name="path">Monitored path.</param>
        /// <param name="handler">Event handler.</param>
        public void SetMonitor(IEnumerable<string> path, NotificationHandler handler)
        {
            // Monitoring creates the tree entry on demand; a null handler leaves an entry with no
            // subscriptions.
            this.GetEntry(path, true).AddHandler(handler);
        }

        /// <summary>
        /// Clear handler upon provided path.
        /// </summary>
        /// <param name="path">Monitored path.</param>
        /// <param name="handler">Event handler.</param>
        public void ClearMonitor(IEnumerable<string> path, NotificationHandler handler)
        {
            var entry = this.GetEntry(path, false);
            if (entry != null)
            {
                entry.RemoveHandler(handler);
                // An entry with no handlers left stays in the tree and only a warning is logged.
                if (entry.IsSubscribed == false)
                {
                    Warning(true, 
                        "W4607-09: TODO: clear observer entry " + entry.Path.ToRootedPath() + ".");
                }
            }
        }

        private void ProcessNotify(NotifyEvent e)
        {
            try
            {
                // Handlers are taken as a snapshot, so subscriptions changed during dispatch do
                // not affect this round.
                var tasks = e.Entry.GetHandlers()
                    .Select(h => h(e.Entry.Path)).ToList();
                // With no handlers, the event is completed at once so the entry's pending trigger
                // is cleared and later changes to that path queue new events.
                if (0 < tasks.Count)
                {
                    // Complete runs after all handlers finish, passing any aggregated handler
                    // exception.
                    Task.WhenAll(tasks).ContinueWith((t) =>
                        e.Complete(t.Exception));
                }
                else
                {
                    e.Complete(null);
                }
            }
            catch (Exception x)
            {
                Warning(true, "W4606-07: notification processing error.", x);
                e.Complete(x);
            }
        }

        #endregion

        #region Notification

        public delegate Task NotificationHandler(string[] path);

        #endregion

        #region Privates

        /// <summary>
        /// Get associated notification entry by specified name.
        /// </summary>
        /// <param name="path">Entry path.</param>
        /// <param name="createif">Flag ot create entry if not found.</param>
        /// <returns>Returns notification entry.</returns>
        private NotifyEntry GetEntry(IEnumerable<string> path, bool createif)
        {
            NotifyEntry res;
            lock (_tree)
            {
                // Lookup and creation happen under one lock so two callers cannot create separate
                // entries for the same path.
                if ((res = _tree.Get(path)) == null && createif)
                {
                    _tree.Set(path, res = new NotifyEntry(path));
                }
            }
            return res;
        }

        #endregion

        private readonly Tree<NotifyEntry> _tree;
        
        /// <summary>
        /// Notify event entry.
        /// </summary>
        private class NotifyEvent : WaitableEventBase
        {
            /// <summary>
            /// Gets notify entry.
            /// </summary>
            public NotifyEntry Entry { get; }

            /// <summary>
            /// Create notification event.
            /// </summary>
            /// <param name="entry">Associated entry.</param>
            public NotifyEvent(NotifyEntry entry) : base()
            {
                this.Entry = entry;
            }
        }

        /// <summary>
        /// Notification entry.
        /// </summary>
        private class NotifyEntry
        {
            /// <summary>
            /// Gets entry path.
            /// </summary>
            public string[] Path { get; }

            /// <summary>
            /// Gets subscription flag.
            /// </summary>
            public bool IsSubscribed { get; private set; }

            /// <summary>
            /// Create notification entry.
            /// </summary>
            /// <param name="path">Entry path.</param>
            public NotifyEntry(IEnumerable<string> path)
            {
                _subscriptions = new HashSet<NotificationHandler>();
                this.Path = path.ToArray();
            }

            /// <summary>
            /// Report change from collections.
            /// </summary>
            public NotifyEvent ReportChange()
            {
                NotifyEvent ev;
                lock (_syncroot)
                {
                    // At most one event is outstanding per entry; _trigger is cleared only when
                    // that event completes.
                    if (_trigger == null)
                    {
                        ev = new NotifyEvent(this);
                        ev.OnComplete += this.OnTriggerComplete;
                        _trigger = ev;
                    }
                    else
                    {
                        ev = null;
                    }
                }
                return ev;
            }

            /// <summary>
            /// Add notification handler.
            /// </summary>
            /// <param name="handler">Notification handler.</param>
            public void AddHandler(NotificationHandler handler)
            {
                if (handler != null)
                {
                    lock (_syncroot)
                    {
                        _subscriptions.Add(handler);
                        IsSubscribed = true;
                    }
                }
            }

            /// <summary>
            /// Remove notification handler.
            /// </summary>
            /// <param name="handler">Notification handler.</param>
            public void RemoveHandler(NotificationHandler handler)
            {
                if (handler != null)
                {
                    lock (_syncroot)
                    {
                        _subscriptions.Remove(handler);
                        // The flag is recomputed from the set, so removing an unknown handler
                        // keeps it true while others remain.
                        IsSubscribed = (0 < _subscriptions.Count);
                    }
                }
            }

            /// <summary>
            /// Enumerate notification subscriptions.
            /// </summary>
            /// <returns>Returns notification subscriptions.</returns>
            public IEnumerable<NotificationHandler> GetHandlers()
            {
                lock (_syncroot) return _subscriptions.ToList();
            }

            /// <summary>
            /// Report trigger complete.
            /// </summary>
            /// <param name="sender">Event sender.</param>
            /// <param name="e">Event arguments.</param>
            private void OnTriggerComplete(object sender, EventArgs e)
            {
                lock (_syncroot)
                {
                    _trigger = null;
                }
            }

            private HashSet<NotificationHandler> _subscriptions;
            private readonly object _syncroot = new object();
            private NotifyEvent _trigger;
        }
    }
}
