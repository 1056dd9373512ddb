/*
 * Immutable notification record holding a required kind, an optional instance and content, and the
 * UTC time of construction; a null kind throws ArgumentNullException.
 */
using System;

namespace DORLERIA.Notifications
{
    public class NotificationEventArgs
    {
        public NotificationEventArgs(string kind, object instance = null, object content = null)
        {
            this.EventTime = DateTime.UtcNow;
            this.Kind = kind ?? throw new ArgumentNullException("kind");
            this.Instance = instance;
            this.Content = content;
        }

        public string Kind { get; }

        public object Instance { get; }

        public object Content { get; }

        public DateTime EventTime { get; }
    }
}
