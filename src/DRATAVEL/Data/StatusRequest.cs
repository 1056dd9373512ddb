using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// STATUS request; Actions name optional status sections.
    /// </summary>
    public class StatusRequest
    {
        public List<string> Actions;
    }
}
