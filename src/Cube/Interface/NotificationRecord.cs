using System;

namespace Cube.Interface
{
    /// <summary>
    /// Provides a record of pending notifications to anchor-key.
    /// </summary>
    public class NotificationRecord
    {
        /// <summary>
        /// Specifies anchor to notify.
        /// </summary>
        public byte[] Anchor;

        /// <summary>
        /// Specifies time of notification.
        /// </summary>
        public DateTime NotifyTime;
    }
}
