namespace DRATAVEL.Data
{
    /// <summary>
    /// SUBSCRIBE request: anchors to add to and remove from the notifications.
    /// </summary>
    public class SubscribeRequest
    {
        public StreamKeySet Add;

        public StreamKeySet Remove;
    }
}
