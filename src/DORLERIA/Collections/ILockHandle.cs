/*
 * Handle for one lock request, reporting owner, token, state, acquisition and expiry times and
 * timeout flags, with an explicit Release besides Dispose.
 */
using System;

namespace DORLERIA.Collections
{
    public interface ILockHandle : IDisposable
    {
        bool IsExclusive { get; }
        string Owner { get; }
        string Token { get; }
        Data.LockState State { get; }
        bool WasAcquired { get; }
        DateTime AcquisitionStartTime { get; }
        DateTime ExpirationTime { get; }
        bool IsExpired { get; }
        bool IsWaitTimeout { get; }

        void Release();
    }
}
