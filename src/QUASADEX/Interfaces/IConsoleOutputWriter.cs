/*
 * Writes a single untyped result object to console output.
 */
namespace QUASADEX.Interfaces
{
    public interface IConsoleOutputWriter
    {
        #region Members

        void Write(object result);

        #endregion
    }
}
