/*
 * Describes a read-only notification: its kind, instance and content, event time, header, body and
 * actions, a capture flag, receipt status and free-form parameters.
 */
namespace DORLERIA.Notifications {
    using System;
    
    /// <summary>
    /// Unseen is zero, so it is the default for an uninitialized status.
    /// </summary>
    public enum NotificationReceiptStatus {
        Unseen = 0,

        Received = 10,

        /// <summary>
        /// The receiver opened the notification.
        /// </summary>
        Opened = 20,
    }

    public interface INotificationInfo {
        string Kind { get; }
        string Instance { get; }
        string Content { get; }

        DateTime EventTime { get; }
        string Header { get; }
        string Body { get; }
        string Actions { get; }
        bool ShouldCapture { get; }
        NotificationReceiptStatus Status { get; }

        object Parameters { get; }
    }
}
