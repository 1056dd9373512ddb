using DORLERIA.Drivers.CUBE.Abstract;
using DORLERIA.Drivers.CUBE.Locking;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using Common;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Security;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DORLERIA.Drivers.CUBE
{
    /// <summary>
    /// Implements a CUBE locking driver.
    /// </summary>
    public class CubeLockingDriver : CubeDriverBase, IDistributedLockingService
    {
        /// <summary>
        /// Handles are keyed by TokenKey. Every access locks the dictionary itself, so handles can
        /// be opened and released from different threads.
        /// </summary>
        private readonly Dictionary<string, DistributedLockRequest> _locks;

        #region Ctor.

        /// <summary>
        /// Creates a new <see cref="CubeLockingDriver"/> instance based on paramaters.
        /// </summary>
        public CubeLockingDriver(RepositoryDriverParameters parameters) : base(parameters)
        {
            _locks = new Dictionary<string, DistributedLockRequest>();
            // The notification service is looked up only on the first access to Notifications. The
            // resulting task is cached, so every caller shares that one lookup, including its
            // failure if it fails.
            _notifications = new Lazy<Task<INotificationService>>(ValidateNotifications);
        }

        /// <summary>
        /// Reference to node's notification system (to distribute lock recall).
        /// </summary>
        public Task<INotificationService> Notifications => _notifications.Value;
        private readonly Lazy<Task<INotificationService>> _notifications;

        private async Task<INotificationService> ValidateNotifications()
        {
            var locator = RepositoryManager.Lookup(Parameters.Location);
            var service = await locator.GetProperty<INotificationService>(Parameters.Security);
            return service;
        }

        #endregion

        /// <summary>
        /// Opens a request handle with distributed lock management.
        /// </summary>
        /// <param name="anchorkey">Anchor identifier to bind lock to.</param>
        /// <param name="exclusive">Whether this is an exclusive lock.</param>
        public IDistributedLockHandle OpenHandle(byte[] anchorkey, bool exclusive)
        {
            lock (_locks)
            {
                var handle = new DistributedLockRequest(this, anchorkey, exclusive);
                // Add throws if a handle with the same TokenKey is already registered. In that
                // case no handle is returned.
                _locks.Add(handle.TokenKey, handle);
                return handle;
            }
        }

        internal void UnRegister(DistributedLockRequest handle)
        {
            lock (_locks)
            {
                // Releasing a handle that is unknown or already removed only logs a warning and
                // does not throw, so a double release is tolerated.
                if (!_locks.Remove(handle.TokenKey))
                    Warning(true, $"W4612-01: DLM handle [{handle}] was not found, ignored.");
            }
        }
    }
}
