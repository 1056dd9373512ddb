namespace DRATAVEL.Data
{
    /// <summary>
    /// A user subscribed to an anchor.
    /// </summary>
    public class NotificationRecipient
    {
        public string UserName;
    }
}
