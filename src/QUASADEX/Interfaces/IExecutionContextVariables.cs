/*
 * Gets and sets variables by identifier.
 */
using QUASADEX;
using QUASADEX.Commands;


namespace QUASADEX.Interfaces
{
    public interface IExecutionContextVariables
    {
        #region Definitions
        #endregion

        #region Members

        /// <summary>
        /// The optional flag defaults to false.
        /// </summary>
        object GetVariable(IVariableIdentifier id, bool optional = false);

        /// <summary>
        /// Returns an object as well as taking the new value.
        /// </summary>
        object SetVariable(IVariableIdentifier id, object newvalue);

        #endregion
    }
}
