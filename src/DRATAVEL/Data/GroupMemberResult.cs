namespace DRATAVEL.Data
{
    /// <summary>
    /// A group membership of a user.
    /// </summary>
    public class GroupMemberResult
    {
        public string GroupURI;

        public string MemberName;

        public string RoleName;
    }
}
