/*
 * Registers a controller's classes with the given execution target.
 */
using QUASADEX;

namespace QUASADEX.Interfaces
{
    public interface IExecutionControllerRegistration
    {
        #region Definitions

        #endregion

        #region Members

        void RegisterClasses(IExecutionTarget et);

        #endregion
    }
}
