using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// The content containers.
    /// </summary>
    public class ContentContainerCollection
    {
        public List<ContentContainerStatus> Containers;
    }
}
