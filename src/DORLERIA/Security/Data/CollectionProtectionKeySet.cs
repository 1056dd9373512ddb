using System.Collections.Generic;
using DORLERIA.Security;

namespace DORLERIA.Security.Data
{
    /// <summary>
    /// Retains the time history of collection protection keys.
    /// </summary>
    public class CollectionProtectionKeySet
    {
        /// <summary>
        /// The list is public and mutable, so callers can add or replace keys directly; nothing
        /// here orders the entries or rejects nulls or duplicates.
        /// </summary>
        public List<ICollectionProtectionKey> CPKs = new List<ICollectionProtectionKey>();
    }
}
