/*
 * Opens a lock handle for an anchor key, with an exclusive flag.
 */
namespace DORLERIA.Repositories {
    public interface IDistributedLockingService {
        IDistributedLockHandle OpenHandle(byte[] anchorkey, bool exclusive);
    }

}
