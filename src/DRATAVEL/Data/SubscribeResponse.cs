using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// SUBSCRIBE response.
    /// </summary>
    public class SubscribeResponse
    {
        public List<SubscriptionStatus> Results;
    }
}
