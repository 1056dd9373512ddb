/*
 * A disposable lock handle that is acquired asynchronously with an optional timeout.
 */
namespace DORLERIA.Repositories {
    using System;
    using System.Threading.Tasks;

    public interface IDistributedLockHandle : IDisposable {
        Task Acquire(TimeSpan? timeout = default);
    }
}
