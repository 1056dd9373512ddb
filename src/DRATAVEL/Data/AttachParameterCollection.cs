using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A list of AttachParameters that serializes as one element.
    /// </summary>
    public class AttachParameterCollection
    {
        public List<AttachParameters> Items;
    }
}
