using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// QUERY response: the attachments found under the anchor.
    /// </summary>
    public class QueryResponse
    {
        public byte[] AnchorKey;

        public List<AttachResult> Attachments;

        public QueryResponse WithAttachResult(AttachResult item)
        {
            Attachments = Attachments ?? new List<AttachResult>();
            Attachments.Add(item);
            return this;
        }
    }
}
