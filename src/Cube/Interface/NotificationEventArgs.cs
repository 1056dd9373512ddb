using System;

namespace Cube.Interface
{
    /// <summary>
    /// Provides modification event tracking onto attachment modifications.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets anchor key of notification event.
        /// </summary>
        public byte[] AnchorKey;
    }
}
