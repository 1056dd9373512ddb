using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// RETAIN response: the policies listed and the results per stream key.
    /// </summary>
    public class RetentionResponse
    {
        public List<RetentionPolicyStatus> Policies;

        public List<RetentionResult> Results;
    }
}
