using System;

namespace Common.Logging {
    /// <summary>
    /// Options handed to <see cref="ILogFollower.Submit"/> with each message.
    /// </summary>
    [Flags]
    public enum LogMessageSubmitOptions {
        None = 0,
    }
}
