using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Records returned by a configuration action.
    /// </summary>
    public class ConfigurationResponse
    {
        public List<object> Items;
    }
}
