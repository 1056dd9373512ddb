/*
 * Initializes a controller against an execution target and returns an untyped object.
 */
namespace QUASADEX.Interfaces
{
    public interface IExecutionController
    {
        #region Definitions

        #endregion

        #region Members

        object Initialize(IExecutionTarget et);

        #endregion
    }
}
