using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Notification that an anchor changed, with the users to tell.
    /// </summary>
    public class NotificationIndication
    {
        public byte[] AnchorKey;

        public List<NotificationRecipient> Recipients;
    }
}
