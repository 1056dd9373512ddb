using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Records returned by a quota action.
    /// </summary>
    public class QuotaResponse
    {
        public List<object> Items;
    }
}
