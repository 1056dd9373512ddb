/*
 * Registers and unregisters IExecutionTargetCallback instances, which accept messages through
 * SendCallbackMessage.
 */
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Interfaces
{
    public interface IExecutionTargetCallbackSource
    {
        #region Members
        void RegisterCallback(IExecutionTargetCallback callback);

        void UnRegisterCallback(IExecutionTargetCallback callback);

        #endregion
    }
}
