using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A page of contents; LastKey continues the listing.
    /// </summary>
    public class ContentStatusCollection
    {
        public List<ContentStatus> Contents;

        public int LastKey;
    }
}
