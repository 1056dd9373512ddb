using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// STATUS response: the user principal name and the status records.
    /// </summary>
    public class StatusResponse
    {
        public string UPN;

        public List<object> Items;
    }
}
