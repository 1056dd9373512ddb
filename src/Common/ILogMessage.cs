using System;
using Common.Logging;

namespace Common
{
    /// <summary>
    /// A submitted log message as the followers receive it.
    /// </summary>
    public interface ILogMessage
    {
        string Application { get; }
        string Key { get; }
        string EventCode { get; }
        DateTime EventTime { get; }
        string Origin { get; }
        LogSeverity Severity { get; }
        string Header { get; }
        string Source { get; }
        string MachineName { get; }
        string ProcessIdentifier { get; }
        ILogMessageContent[] Body { get; }

        /// <summary>
        /// Position of the message in its context; a follower may renumber it.
        /// </summary>
        long Sequence { get; set; }
    }
}
