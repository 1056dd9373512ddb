/*
 * Carries the requested scope, owner and type of a lock; the one-argument constructor sets only
 * the owner.
 */
namespace Communication.Interfaces.DAV
{
    public class DAVLockSpec
    {
        public DAVLockScope Scope { get; set; }

        public string Owner { get; set; }

        public DAVLockType LockType { get; set; }

        public DAVLockSpec() {}

        public DAVLockSpec(string owner)
        {
            Owner = owner;
        }
    }
}
