/*
 * Lock bookkeeping for one path: it hands out waiters for new requests, lists active handles,
 * optionally by token, or all handles, and releases locks by token.
 */
using System.Collections.Generic;

namespace DORLERIA.Collections
{
    public interface ILockEntry
    {
        string Path { get; }

        ILockWaiter GetWaiter(Data.LockParameters parameters);
        IEnumerable<ILockHandle> QueryActive(string token = null);
        IEnumerable<ILockHandle> GetAllHandles();
        void Release(string token);
    }
}
