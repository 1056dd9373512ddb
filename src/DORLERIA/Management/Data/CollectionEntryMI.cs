using Common;

namespace DORLERIA.Management.Data
{
    /// <summary>
    /// MI record for collection manager entry.
    /// </summary>
    public class CollectionEntryMI
    {
        /// <summary>
        /// One row per collection entry, copied from the manager entry.
        /// </summary>
        public string CollectionURI;
        public string FileName;

        public CollectionEntryMI() { }
    }
}
