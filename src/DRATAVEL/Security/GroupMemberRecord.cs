using System;

namespace DRATAVEL.Security
{
    /// <summary>
    /// One member of a group, as a signed group certificate asserts it.
    /// </summary>
    public class GroupMemberRecord
    {
        public string GroupURI;

        public string MemberName;

        public string RoleName;

        public string SignerName;

        public string SignerKeyID;

        public byte[] Evidence;

        public DateTime NotBefore;

        public DateTime NotAfter;
    }
}
