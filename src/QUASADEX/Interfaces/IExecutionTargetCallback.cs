/*
 * Sends one callback message and returns a boolean outcome.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    public interface IExecutionTargetCallback
    {
        #region Members
        bool SendCallbackMessage(object message);

        #endregion
    }
}
