namespace DRATAVEL.Data
{
    /// <summary>
    /// Sent over a web socket to start (Enable) the notifications of one listener instance; the
    /// host answers with the instance it registered.
    /// </summary>
    public class NotificationControl
    {
        public string Instance;

        public bool Enable;
    }
}
