namespace DRATAVEL.Data
{
    /// <summary>
    /// One retention policy of the user.
    /// </summary>
    public class RetentionPolicyStatus
    {
        public byte[] PolicyKey;

        public string PolicyOwner;

        public string StorageGroup;

        public long BytesActive;

        public string Origin;
    }
}
