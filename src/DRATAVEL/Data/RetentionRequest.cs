using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// RETAIN request: the action, the stream keys affected and the policies.
    /// </summary>
    public class RetentionRequest
    {
        public RetentionAction Action;

        public StreamKeySet Affected;

        public List<RetentionParameters> Parameters;

        public RetentionRequest WithAffected(byte[] streamkey)
        {
            Affected = (Affected ?? new StreamKeySet()).WithStreamKey(streamkey);
            return this;
        }
    }
}
