using System;

using DRATAVEL.Data;

namespace DRATAVEL.Network
{
    /// <summary>
    /// Keeps the notification receivers per user and forwards attach notifications to them.
    /// </summary>
    public interface INotificationManager
    {
        void RegisterReceiver(INotificationReceiver receiver);

        /// <summary>
        /// Returns the receiver of the user and instance; without one, the factory makes it, or
        /// null is returned when there is no factory.
        /// </summary>
        INotificationReceiver AcquireReceiver(string username, string instance, Func<INotificationReceiver> factory = null);

        void CloseReceiver(INotificationReceiver receiver);

        void SendNotification(NotificationIndication indication);
    }
}
