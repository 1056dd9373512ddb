/*
 * Plain data holder exposing one public lock-entry count, defaulting to zero.
 */
using DORLERIA.Management;

namespace DORLERIA.Management.Data
{
    public class LockManagerMI
    {
        public int NumberOfLockEntries;

        public LockManagerMI()
        {
        }
    }
}
