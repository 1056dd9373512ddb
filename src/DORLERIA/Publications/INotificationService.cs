/*
 * Adds callbacks for an anchor key asynchronously and removes them synchronously, and the service
 * itself must be disposed.
 */
namespace DORLERIA.Publications {
    using DORLERIA.Notifications;
    using System;
    using System.Threading.Tasks;

    public interface INotificationService : IDisposable {
        Task RegisterListener(byte[] anchorkey, NotificationEventHandler callback);
        
        void UnRegisterListener(byte[] anchorkey, NotificationEventHandler callback);
    }
}
