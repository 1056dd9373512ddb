/*
 * Logging and assertion helpers for DAV classes. Each logging helper does nothing unless its
 * condition is true. Log headers show the object's ToString, left-aligned and padded to 30
 * characters, followed by the message.
 */
using Common;

namespace Communication.Server.DAV.Abstract
{
    public abstract class DAVObjectBase
    {
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Shorthand that logs at Trace severity.
        /// </summary>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Trace(true, LogSeverity.Trace, message, data);
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// Inverse of the logging helpers: throws ApplicationException when the condition is false,
        /// with a default message if none is given.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
                throw new System.ApplicationException(message ?? "M4327-14: DAV check error.");
        }
    }
}
