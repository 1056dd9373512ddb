/*
 * Collects notifications about anchor keys and forwards them to registered receivers in batches on
 * a timer. Receivers are held per user name and then per instance name; SendNotification adds the
 * current receivers of each recipient user to a pending set for the anchor key, and the periodic
 * tick drains every pending set and calls ForwardNotification on each receiver. Both maps share
 * one lock, and the tick schedules the next one after each run.
 */
namespace DRATAVEL.Network
{
    using DRATAVEL.Data;
    using DRATAVEL.Diagnostics;
    using Common;
    using System.Linq;
    using Common.Stateful;
    using System;
    using System.Collections.Generic;

    internal sealed class NotificationManager : StatefulObject, INotificationManager, IDisposable
    {
        private readonly Dictionary<string, UserEntry> _notificationreceivers;
        /// <summary>
        /// Keyed by byte[]; arrays compare by reference by default, so the supplied
        /// ByteArrayComparer decides which anchor keys share one pending entry.
        /// </summary>
        private readonly Dictionary<byte[], AnchorEntry> _pendinganchors;
        private readonly object SyncRoot = new object();

        private int _id;

        public NotificationManager()
        {
            _id = ObjectNumberFactory.GetNextID();
            _notificationreceivers = new Dictionary<string, UserEntry>();
            _pendinganchors = new Dictionary<byte[], AnchorEntry>(new ByteArrayComparer());
            this.Timers = new TimerScheduler();
            // The tick handler is registered before the first tick is scheduled, so the first
            // queued TickEvent already has a handler.
            this.AddHandler<TickEvent>(this.ProcessTick);
            this.ScheduleTick();
        }

        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELNotificationManagerTraceFlag));

        protected override bool ShowEvents => this.Verbose;

        public override string ToString() => this.GetType().Name + "(" + _id + ")";

        /// <summary>
        /// Notifications still pending and not yet forwarded are dropped when the maps are cleared
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (SyncRoot)
            {
                _notificationreceivers.Clear();
                _pendinganchors.Clear();
            }

            this.Timers.Dispose();
            base.Dispose(disposing);
        }

        void INotificationManager.RegisterReceiver(INotificationReceiver receiver)
        {
            lock (SyncRoot)
            {
                var key = receiver.UserName;
                var entry = this.GetEntry(key);
                // Registering uses the indexer, so a receiver with the same instance name replaces
                // the earlier one for that user instead of failing.
                entry.Receivers[receiver.Instance] = receiver;
                this.Trace(this.Verbose, "M4552-11: CUBE notification receiver registered.");
            }
        }

        INotificationReceiver INotificationManager.AcquireReceiver(string username, string instance, Func<INotificationReceiver> factory)
        {
            UserEntry entry;
            INotificationReceiver result;

            lock (SyncRoot)
            {
                entry = this.GetEntry(username);

                // The factory is called only when no receiver exists for the user and instance,
                // and runs while the lock is held; without a factory nothing is added.
                if (!entry.Receivers.TryGetValue(instance, out result) && factory != null)
                {
                    result = factory();
                    entry.Receivers.Add(instance, result);

                    this.Trace(this.Verbose, $"M5239-03: CUBE notification receiver [{result}] acquired.");
                }
            }

            return result;
        }

        void INotificationManager.CloseReceiver(INotificationReceiver receiver)
        {
            lock (SyncRoot)
            {
                // Looks up without creating, so closing for an unknown user does nothing; removal
                // goes by instance name only, so whatever receiver is registered under that name
                // is removed, and the user's entry stays even when it becomes empty.
                var entry = this.GetEntry(receiver.UserName, false);
                if (entry != null)
                {
                    if (entry.Receivers.Remove(receiver.Instance))
                    {
                        this.Trace(this.Verbose, "M4552-11: CUBE notification receiver removed.");
                    }
                }
            }
        }

        void INotificationManager.SendNotification(DRATAVEL.Data.NotificationIndication indication)
        {
            // Receivers are copied into the pending set now, so users with no entry at this moment
            // are skipped and a receiver closed before the next tick is still forwarded to; a
            // receiver named in several indications for the same anchor key before a tick is
            // forwarded once, since the set holds it once.
            lock (this.SyncRoot)
            {
                var pending = this.GetAnchorEntry(indication.AnchorKey);

                foreach (var recipient in indication.Recipients)
                {
                    var entry = this.GetEntry(recipient.UserName, false);
                    if (entry != null)
                    {
                        pending.Add(entry.Receivers.Values);
                    }
                }
            }
        }

        private void ProcessTick(TickEvent e)
        {
            AnchorEntry[] pending;

            // Pending entries are taken and cleared under the lock, but forwarding runs outside
            // it, so receivers are called without the lock held and notifications arriving
            // meanwhile go into the next batch.
            lock (this.SyncRoot)
            {
                pending = this._pendinganchors.Values.ToArray();
                this._pendinganchors.Clear();
            }

            foreach (var each in pending)
            {
                foreach (var receiver in each.Receivers)
                {
                    this.Trace(this.Verbose, $"M4552-12: forward notification {each.AnchorKey.To20String()} to {receiver.UserName.Quote()} ...");
                    try
                    {
                        receiver.ForwardNotification(each.AnchorKey);
                    }
                    catch (Exception exception)
                    {
                        this.Warning(true, "W4923-07: CUBE notification receiver error:", exception);
                    }
                }
            }

            // The next tick is scheduled only after this batch has been forwarded.
            this.ScheduleTick();
        }

        private AnchorEntry GetAnchorEntry(byte[] anchorkey)
        {
            AnchorEntry result;

            // Monitor locks are reentrant, so taking SyncRoot again here while SendNotification
            // already holds it does not block.
            lock (this.SyncRoot)
            {
                if (!_pendinganchors.TryGetValue(anchorkey, out result))
                {
                    result = new AnchorEntry(anchorkey);
                    this._pendinganchors.Add(anchorkey, result);
                }
            }

            return result;
        }

        private UserEntry GetEntry(string key, bool createif = true)
        {
            UserEntry result;

            lock (this.SyncRoot)
            {
                // The non-short-circuit & means TryGetValue runs in every case; with createif true
                // a missing user gets a new empty entry, with createif false the null left by
                // TryGetValue is returned.
                if (!_notificationreceivers.TryGetValue(key, out result) & createif)
                {
                    result = new UserEntry(key);
                    _notificationreceivers.Add(key, result);
                }
            }

            return result;
        }

        private TimerScheduler Timers { get; }

        /// <summary>
        /// Schedule a single timed event to periodically perform maintenance.
        /// </summary>
        private void ScheduleTick() =>
            this.Timers.SetTimeout("tick", 1, () => this.QueueEvent(new TickEvent()));

        private class TickEvent : EventBase
        {
        }

        /// <summary>
        /// Implements a 1:N pending notification recipient on a per-anchorkey basis.
        /// </summary>
        private class AnchorEntry
        {
            /// <summary>
            /// The notified anchor key.
            /// </summary>
            public byte[] AnchorKey { get; }

            /// <summary>
            /// The pending notification receivers.
            /// </summary>
            public HashSet<INotificationReceiver> Receivers { get; }

            /// <summary>
            /// Creates a pending anchor notification entry.
            /// </summary>
            /// <param name="anchorKey">The notified anchor key.</param>
            public AnchorEntry(byte[] anchorKey)
            {
                AnchorKey = anchorKey;
                Receivers = new HashSet<INotificationReceiver>();
            }

            public void Add(IEnumerable<INotificationReceiver> receivers)
            {
                foreach (var each in receivers) this.Receivers.Add(each);
            }
        }

        /// <summary>
        /// Implements a 1:N notification receiver on a per-user basis.
        /// </summary>
        private class UserEntry
        {
            /// <summary>
            /// The user name owning this entry.
            /// </summary>
            public string UserName { get; }

            /// <summary>
            /// The user's notification receivers.
            /// </summary>
            public Dictionary<string, INotificationReceiver> Receivers { get; }

            /// <summary>
            /// Creates a user notification entry.
            /// </summary>
            /// <param name="username">The notified user.</param>
            public UserEntry(string username)
            {
                UserName = username;
                Receivers = new Dictionary<string, INotificationReceiver>();
            }
        }
    }
}
