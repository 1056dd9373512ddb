using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// The permissions of a user, collected over its groups.
    /// </summary>
    public class PermissionUserInfo
    {
        public string UserName;

        public List<PermissionLevel> Permissions;

        public List<string> GroupURIs;
    }
}
