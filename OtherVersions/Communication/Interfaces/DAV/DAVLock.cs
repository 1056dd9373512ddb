/*
 * Enumerates the lock scope and lock type values used for WebDAV locks.
 */
namespace Communication.Interfaces.DAV
{
    public enum DAVLockScope
	{
		exclusive,
		shared
	}
	public enum DAVLockType
	{
		write,
		transaction
	}
}
