namespace DRATAVEL.Data
{
    /// <summary>
    /// Tells a CUBE.NET client which of its subscribed anchors changed.
    /// </summary>
    public class NotificationAdvise
    {
        public StreamKeySet AnchorSet;
    }
}
