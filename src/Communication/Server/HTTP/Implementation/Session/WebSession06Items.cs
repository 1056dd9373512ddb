/*
 * Keeps the session's named items in a dictionary guarded by a lock, acting as a cache over the
 * manager's storage. Setting an item adds, replaces or removes the entry, and only a real change
 * writes through to the manager and queues a PersistSessionEvent. Reading a missing key loads it
 * through LoadItem and caches the result, recording an absent key with a placeholder so repeated
 * misses skip storage until that placeholder expires. Reading is refused while an event is being
 * processed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Communication.Diagnostics;
using Communication.Interfaces;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;
using Common;

namespace Communication.Server.HTTP.Implementation.Session
{
    public abstract class WebSession06Items : WebSession05Principal
    {
        private readonly object _itemlock = new object();
        /// <summary>
        /// Values are either real items or UnmatchedItemPlaceholder markers for keys known to be
        /// absent.
        /// </summary>
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        protected WebSession06Items(IWebSessionManager manager)
            : base(manager)
        { }

        private bool ShowItems => ClassTrace.IsTraceEnabled(typeof(WebSessionItemTraceFlag));

        protected override void OnItemChanged(string key, object value)
        {
            base.OnItemChanged(key, value);

            // persist the management events:
            Manager.PersistItem(Session, key, value);

            QueueEvent(new PersistSessionEvent()); // defered, have to wait for session routing.
        }
        public sealed override void SetItem(string key, object value)
        {
            var changed = false;

            ValidateEventProcessing(false);

            lock (_itemlock)
            {
                if (value != null)
                {
                    if (_items.TryGetValue(key, out var previous))
                    {
                        // Reference comparison: storing the same instance again is no change,
                        // while an equal but distinct instance counts as one.
                        if (previous != value)
                        {
                            _items[key] = value;
                            changed = true;
                        }
                    }
                    else
                    {
                        _items.Add(key, value);
                        changed = true;
                    }
                }
                else
                {
                    // A null value means delete; clearing a key that is not present reports no
                    // change and triggers nothing.
                    changed = _items.Remove(key);
                }
            }
            // Logging and OnItemChanged run after the lock is released.
            if (changed)
            {
                if (ShowItems)
                {
                    if (value != null)
                        Log.Debug("[{0,-30}] item+ [{1,-40}] ===== [{2}].", this, key.Quote(), value);
                    else
                        Log.Debug("[{0,-30}] item- [{1,-40}] cleared.", this, key.Quote());
                }
                OnItemChanged(key, value);
            }
        }
        public override object GetItem(string key)
        {
            object value = null;

            if (IsProcessing)
                throw new InvalidOperationException("E2195-08: cannot access session items while processing an event.");

            // get item
            bool found;
            lock (_itemlock)
                found = _items.TryGetValue(key, out value);
            // An unexpired placeholder counts as found with a null value, so storage is not asked
            // again; once it expires, found turns false and the key is reloaded.
            if (value is UnmatchedItemPlaceholder ump)
            {
                if (ump.IsExpired)
                    found = false;
                value = null;
            }

            // resolve or load item ...
            if (!found)
            {
                value = LoadItem(key);

                // Cache the resolved item instance.
                lock (_itemlock)
                {
                    if (value != null)
                    {
                        if (ClassTrace.IsTraceEnabled(typeof(WebSessionTraceFlag)))
                        {
                            Trace("item " + key.Quote() + " loaded from session storage.");
                        }
                        _items[key] = value;
                    }
                    else
                    {
                        // Caches the miss so later reads return null without hitting storage.
                        _items[key] = new UnmatchedItemPlaceholder();
                    }
                }
            }

            return value;
        }
        protected override void RemoveItems(Func<object, bool> selector)
        {
            IEnumerable<KeyValuePair<string, object>> removed;
            lock (_itemlock)
            {
                removed = _items.ToList();
            }
            // The filter is deferred, so the selector runs when the sequence is enumerated: once
            // inside the second lock and again in the loop below.
            removed = removed.Where(p => selector(p.Value));
            lock (_itemlock)
            {
                foreach (var key in removed.Select(p => p.Key))
                {
                    _items.Remove(key);
                }
            }
            foreach (var item in removed)
            {
                // Only serializable values are cleared from storage, by persisting null under
                // their key.
                if (item.Value is IWebSessionSerializable)
                {
                    PersistItem(item.Key, null);
                }
            }
        }
    }
}
