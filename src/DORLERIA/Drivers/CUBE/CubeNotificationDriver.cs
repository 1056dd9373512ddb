/*
 * Keeps a per-process table of anchor keys and their callbacks, sends subscribe and unsubscribe
 * requests through the CUBE client, and forwards incoming anchor attachment events to the
 * callbacks registered for that key. A lazily created notification listener is the single event
 * source; its close event leads, while subscriptions remain, to a new listener and a resubmission
 * of every key in the table. Failed reconnects invalidate both the client and the listener and
 * schedule another attempt on a timer until one succeeds or the driver is disposed. The entry
 * table is shared across threads and is only touched under its own lock.
 */
using DORLERIA.Drivers.CUBE.Abstract;
using DORLERIA.Notifications;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using Common;
using DRATAVEL.Data;
using DRATAVEL.Network;
using Security.Context;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static DORLERIA.Drivers.CUBE.CubeExtensions;

namespace DORLERIA.Drivers.CUBE
{
    /// <summary>
    /// Implements a <see cref="DRATAVEL.ICUBE4365Client"/> subscription module (notification driver).
    /// </summary>
    public class CubeNotificationDriver : CubeDriverBase, INotificationService, IDisposable, IServiceProvider
    {
        /// <summary>
        /// Static, so all driver instances in the process share one identifier; it is generated on
        /// first use of InstanceIdentifier.
        /// </summary>
        private static readonly Lazy<string> _instance = new Lazy<string>(ValidateInstance);
        /// <summary>
        /// Replaced as a whole by InvalidateListener, so each Listener read after an invalidation
        /// starts a fresh creation task.
        /// </summary>
        private Lazy<Task<INotificationListener>> _listener;
        /// <summary>
        /// Guarded by locking the dictionary itself; every read and write below happens inside that
        /// lock.
        /// </summary>
        private readonly Dictionary<byte[], Entry> _entries;
        /// <summary>
        /// Checked by the reconnect path and the timer callback so no new connection work starts
        /// after Dispose.
        /// </summary>
        private bool _wasdisposed;

        #region Ctor. and Dtor.

        /// <summary>
        /// Gets the random identifier of this process instance.
        /// </summary>
        protected string InstanceIdentifier => _instance.Value;

        /// <summary>
        /// Reference to node's notification system (to distribute publications).
        /// </summary>
        protected Task<INotificationListener> Listener => _listener.Value;

        /// <summary>
        /// Yes in all cases.
        /// </summary>
        protected override bool UseWebSocket => true;

        /// <summary>
        /// Creates a new <see cref="CubeNotificationDriver"/>.
        /// </summary>
        public CubeNotificationDriver(RepositoryDriverParameters parameters) : base(parameters)
        {
            // Byte arrays compare by reference by default, so without a custom comparer two arrays
            // holding the same key would become separate entries.
            _entries = new Dictionary<byte[], Entry>(new ByteArrayComparer());

            // Only installs the lazy factory; no listener is created until Listener is first
            // awaited.
            InvalidateListener();
            Trace(Verbose, $"M4555-06: notification driver created.");
        }

        /// <summary>
        /// Test for trace flag.
        /// </summary>
        protected override bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeNotificationDriver));

        /// <summary>
        /// Disposes a notification module.
        /// </summary>
        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops.
            if (!_wasdisposed)
            {
                _wasdisposed = true;

                Trace(Verbose, $"M4593-22: disposing ...");

                // Abort any reconnects:
                TimerScheduler.Instance.CancelTimeout(this);

                // Only a listener whose creation task finished successfully has a Result to
                // dispose; a pending or faulted task is left alone.
                if (_listener.IsValueCreated && _listener.Value.Status == TaskStatus.RanToCompletion)
                {
                    _listener.Value.Result.Dispose();
                    Trace(Verbose, $"M4553-11: notification driver disposed.");
                }
            }
        }

        /// <summary>
        /// Disposes the current listener when one was successfully created, then swaps in a new
        /// lazy so the next Listener access calls ValidateListener again.
        /// </summary>
        private void InvalidateListener()
        {
            if (_listener?.IsValueCreated == true && _listener.Value.Status == TaskStatus.RanToCompletion)
                _listener.Value.Result.Dispose();

            _listener = new Lazy<Task<INotificationListener>>(ValidateListener);
        }

        /// <summary>
        /// Draws 16 random bytes from a cryptographic generator and encodes them with ToBase32 to
        /// form the process identifier.
        /// </summary>
        private static string ValidateInstance()
        {
            var rnd = RandomNumberGenerator.Create();
            var key = new byte[16];

            rnd.GetBytes(key);
            return key.ToBase32();
        }

        /// <summary>
        /// Gets (and automatically creates) a the notification listener for the given repository.
        /// </summary>
        private async Task<INotificationListener> ValidateListener()
        {
            // The listener is created with the process identifier, so every listener this process
            // recreates carries the same identifier.
            var result = await Client.CreateNotificationListener(InstanceIdentifier);

            // Event hookups happen before the task completes, so no caller that awaits Listener
            // sees an unwired listener.
            result.AnchorAttachment += OnAnchorAttachment;

            result.Closed += OnClosed;

            Trace(Verbose, $"M4553-09: using listener [{result}].");
            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers a value validator signaling callback method.
        /// </summary>
        public async Task RegisterListener(byte[] anchorkey, NotificationEventHandler callback)
        {
            // Set only by the caller that adds a new key, so exactly one subscribe request goes
            // out per key even when several callers register it concurrently.
            var justcreated = false;
            Entry entry;

            // First register listeners ...
            lock (_entries)
            {
                if (!_entries.TryGetValue(anchorkey, out entry))
                {
                    entry = new Entry(anchorkey);
                    _entries.Add(anchorkey, entry);
                    justcreated = true;
                }

                entry.Callback += callback;
            }

            // Waits for the listener to exist before subscribing; if listener creation fails, the
            // exception reaches the caller and no subscription is sent.
            await Listener;

            // Later registrations for a known key only add their callback, for example a second
            // caller on the same key triggers no request.
            if (justcreated)
            {
                // CLase did not exist, submit subscription request ...
                await SubscriptionControl(anchorkey, remove: false);
                Trace(Verbose, $"M4553-10: listener {anchorkey.To20String()} registered.");
            }
        }

        /// <summary>
        /// Unregisters a value validator signaling callback method.
        /// </summary>
        public void UnRegisterListener(byte[] anchorkey, NotificationEventHandler callback)
        {
            var remove = false;

            lock (_entries)
            {
                if (_entries.TryGetValue(anchorkey, out Entry entry))
                {
                    entry.Callback -= callback;
                    // Removing the last handler leaves the event field null, which is what
                    // HasClients tests.
                    if (!entry.HasClients)
                    {
                        _entries.Remove(anchorkey);
                        remove = true;
                    }
                }
            }

            // The unsubscribe request is sent outside the lock and is not awaited, so this method
            // returns before the server answers.
            if (remove)
            {
                SubscriptionControl(anchorkey, remove: true);
            }
        }

        private async Task SubscriptionControl(byte[] anchorkey, bool remove)
        {
            var keyset = new StreamKeySet().WithStreamKey(anchorkey);
            // Exactly one of Add and Remove is set, so the same request type serves both
            // directions.
            var request = new SubscribeRequest
            {
                Add = remove ? null : keyset,
                Remove = remove ? keyset : null
            };

            var response = await Client.Subscribe(request);
        }

        /// <summary>
        /// Raised by the listener for each attachment event and mapped to callbacks by the event's
        /// anchor key.
        /// </summary>
        private void OnAnchorAttachment(object sender, CubeNotificationEventArgs args)
        {
            Trace(Verbose, $"M4553-11: listener {args.AnchorKey.To20String()} signalled ...");

            // Locate callbacks ...
            Entry entryOrNull = null;

            // Only the lookup is locked; callbacks run after the lock is released so they do not
            // hold up registrations on other threads.
            lock (_entries)
            {
                _entries.TryGetValue(args.AnchorKey, out entryOrNull);
            }

            // Call'em
            if (entryOrNull != null)
            {
                // Keys with no entry, for instance unregistered just before the event arrived, are
                // silently ignored.
                entryOrNull.Trigger(this, new NotificationEventArgs("cube:attachment-notify", args.AnchorKey));
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Check whether we do have active subscriptions:
            bool hasSubscriptions;
            // With no entries left, a closed listener is not replaced.
            lock (_entries) hasSubscriptions = _entries.Count > 0;

            if (hasSubscriptions)
            {
                // Close while used. Try to reconnect to flip connection into another client.
                if (!_wasdisposed)
                {
                    Warning(Verbose, $"M4558-07: listener closed, trigger reconnect ...");
                    InvalidateListener();
                    Reconnect();
                }
                else
                    Warning(Verbose, $"M4558-07: listener closed with active subscriptions.");
            }
            else
            {
                // Client is closed and not needed anymore.
                Warning(Verbose, $"M4558-57: listener closed.");
            }
        }

        /// <summary>
        /// Runs from OnClosed and from the retry timer; being async void, its errors are handled in
        /// its own catch block.
        /// </summary>
        private async void Reconnect()
        {
            if (_wasdisposed) return;

            Trace(Verbose, $"M4558-06: listener reconnecting ...");

            try
            {
                // Reconnect and get a new CUBE client, then re-submit active subscriptions ....

                StreamKeySet keyset;
                // Snapshots all current keys under the lock so the request reflects one consistent
                // state of the table.
                lock (_entries)
                {
                    keyset = new StreamKeySet().WithStreamKeys(_entries.Keys);
                }

                var qsubscribe = new SubscribeRequest
                {
                    Add = keyset
                };

                // Resubmits every active key at once rather than one request per key.
                var response = await Client.Subscribe(qsubscribe);
                // Forces creation of a new listener if an earlier invalidation discarded the old
                // one.
                var listener = await Listener;

                Trace(Verbose, $"M4553-10: listener reconnected [{listener}].");
            }
            catch (Exception ex)
            {
                SetConnectionFailed(ex);
            }
        }

        /// <summary>
        /// Drops both client and listener so the next attempt builds everything afresh, then
        /// retries via the timer; each failure repeats this cycle.
        /// </summary>
        private void SetConnectionFailed(Exception ex)
        {
            if (!_wasdisposed)
            {
                Warning(Verbose, $"W4558-08: notification driver connection error: [{ex.GetType().Name}]:", ex);
                InvalidateClient();
                InvalidateListener();

                // Trigger a reconnect after some time, maybe then eventually another
                // client has become available:
                TimerScheduler.Instance.SetTimeout(this, 5, Reconnect);
            }
        }

        #endregion

        #region Inner classes

        /// <summary>
        /// Holds the combined callback delegate for one anchor key; its lifetime in the table ends
        /// when the last callback is removed.
        /// </summary>
        private class Entry
        {
            public Entry(byte[] anchorkey)
            {
                AnchorKey = anchorkey;
            }

            public byte[] AnchorKey { get; }

            /// <summary>
            /// Gets whether this entry has valid callback clients.
            /// </summary>
            public bool HasClients => Callback != null;

            /// <summary>
            /// Callback list for tracking signals for this federation.
            /// </summary>
            public event NotificationEventHandler Callback;

            public void Trigger(INotificationService sender, NotificationEventArgs args)
            {
                // Callback is read once, so a handler removed concurrently cannot cause a null
                // invocation here.
                Callback?.Invoke(sender, args);
            }
        }

        #endregion
    }
}
