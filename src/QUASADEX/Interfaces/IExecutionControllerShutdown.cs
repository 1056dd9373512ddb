/*
 * Lets an execution controller be shut down.
 */
namespace QUASADEX.Interfaces
{
    public interface IExecutionControllerShutdown
    {
        #region Members

        void Shutdown();

        #endregion
    }
}
