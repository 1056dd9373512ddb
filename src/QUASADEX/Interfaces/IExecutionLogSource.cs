/*
 * Log read source that adds and removes followers, each call returning a boolean.
 */
using Common;
using Common.Logging;

namespace QUASADEX.Interfaces
{
    public interface IExecutionLogSource: ILogReadSource
    {
        #region Members
        bool AddFollower(ILogFollower follower);

        bool RemoveFollower(ILogFollower follower);

        #endregion
    }
}
