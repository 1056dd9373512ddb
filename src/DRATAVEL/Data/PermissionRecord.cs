namespace DRATAVEL.Data
{
    /// <summary>
    /// One permission granted to a user or group.
    /// </summary>
    public class PermissionRecord
    {
        public string UserName;

        public PermissionLevel Permission;
    }
}
