namespace DRATAVEL.Data
{
    /// <summary>
    /// One retention policy and what to do with it.
    /// </summary>
    public class RetentionParameters
    {
        public string PolicyName;

        public RetentionAction ActionCode;
    }
}
