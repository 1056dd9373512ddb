namespace DRATAVEL.Data
{
    /// <summary>
    /// One subscription of the user.
    /// </summary>
    public class SubscriptionStatus
    {
        public byte[] AnchorKey;

        public string UserName;
    }
}
