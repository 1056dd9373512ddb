/*
 * Execution context that also lets callers assign a parameter value by variable identifier.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Interfaces;

using Common;


namespace QUASADEX.Interfaces
{
    public interface IExecutionContextParameters:IExecutionContext
    {
        #region Members
        void SetParameter(IVariableIdentifier id, object value);

        #endregion
    }
}
