/*
 * Receives log messages and reports whether logging is enabled.
 */
using Common;
using Common.Logging;

namespace QUASADEX.Interfaces
{
    public interface IExecutionLogSink
    {
        #region Members
        bool IsLogEnabled { get; }

        void AddLogMessage(ILogMessage log);

        #endregion
    }
}
