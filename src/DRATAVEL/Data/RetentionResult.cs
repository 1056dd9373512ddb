using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Retention state of one stream key, or the streams of one policy.
    /// </summary>
    public class RetentionResult
    {
        public byte[] ItemKey;

        public List<RetentionStatus> Entries;

        public List<RetentionStreamStatus> StreamInfos;
    }
}
