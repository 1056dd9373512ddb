using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A stored content, with its bindings and retentions.
    /// </summary>
    public class ContentStatus
    {
        public int ContentID;

        public byte[] ContentKey;

        public long ContentLength;

        public string ContainerURI;

        public List<ContentBinding> Bindings;

        public List<RetentionStatus> Retentions;
    }
}
