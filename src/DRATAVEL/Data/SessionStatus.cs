namespace DRATAVEL.Data
{
    /// <summary>
    /// Status record of the caller's session.
    /// </summary>
    public class SessionStatus
    {
        public string UserName;

        public string SessionIdentifier;

        public string AuthenticationMethod;

        public AccessPrivilege GeneralAccess;

        public long AssertedQuota;

        public long ActiveQuota;

        public long BSUsed;

        public long BSPurchased;
    }
}
