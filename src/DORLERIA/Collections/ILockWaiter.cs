/*
 * A pending lock request: await GetHandle for the handle, or call Cancel.
 */
using System.Threading.Tasks;

namespace DORLERIA.Collections
{
    public interface ILockWaiter
    {
        Task<ILockHandle> GetHandle();
        void Cancel();
    }
}
