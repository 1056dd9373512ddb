/*
 * Field-only access-control types: an entry pairs a user name with a privilege, a record adds
 * request flags, a quota and a permission, and a result carries a disposition per user.
 */
namespace DRATAVEL.Data
{
    public class AccessControlEntry
    {
        public string UserName;

        public AccessPrivilege Privilege;
    }

    public class AccessControlRecord : AccessControlEntry
    {
        public bool IsRevoke;

        public bool IsQuery;

        public long InitialQuota;

        public PermissionLevel Permission;
    }

    public class AccessControlResult
    {
        public int Disposition;

        public string UserName;

        public PermissionLevel Permission;
    }
}
