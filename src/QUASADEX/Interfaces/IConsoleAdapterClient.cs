/*
 * Client of a console adapter that answers a cancel request with a boolean.
 */
namespace QUASADEX.Interfaces

{
    public interface IConsoleAdapterClient

    {
        #region Members

        bool OnCancel();

        #endregion
    }
}
