using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A list of AttachResult that serializes as one element.
    /// </summary>
    public class AttachResultCollection
    {
        public List<AttachResult> Items;
    }
}
