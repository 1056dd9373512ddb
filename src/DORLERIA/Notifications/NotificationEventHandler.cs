/*
 * Declares two callback signatures, one for event arguments and one for notification info.
 */
namespace DORLERIA.Notifications {
    public delegate void NotificationEventHandler(object sender, NotificationEventArgs args);

    public delegate void NotificationInfoHandler(object sender, INotificationInfo info);
}
