using System.Collections.Generic;

using DRATAVEL.Data;

namespace DRATAVEL.Converters
{
    /// <summary>
    /// Builds the access control list an attachment carries.
    /// </summary>
    public static class AttachmentAccessConverter
    {
        /// <summary>
        /// Grants the user the privilege and returns the same list.
        /// </summary>
        public static AttachmentAccessControl WithEntry(this AttachmentAccessControl acl, string username, AccessPrivilege privilege)
        {
            acl.Entries = acl.Entries ?? new List<AccessControlEntry>();
            acl.Entries.Add(new AccessControlEntry { UserName = username, Privilege = privilege });

            return acl;
        }
    }
}
