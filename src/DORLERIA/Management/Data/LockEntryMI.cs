using Common;

namespace DORLERIA.Management.Data
{
    /// <summary>
    /// Mi record for collection lock.
    /// </summary>
    public class LockEntryMI
    {
        public string Path;
        /// <summary>
        /// Never set by the lock conversion in the collection source, so it reads false.
        /// </summary>
        public bool IsExclusive;
        public LockEntryMI() { }
    }
}
