namespace DRATAVEL.Network
{
    /// <summary>
    /// One connection of a user that is told about changed anchors.
    /// </summary>
    public interface INotificationReceiver
    {
        string UserName { get; }

        string Instance { get; }

        void ForwardNotification(byte[] anchorkey);
    }
}
