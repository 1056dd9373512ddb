/*
 * Adds a settable, untyped Actor to commands that already carry a result.
 */
using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    public interface ICommandWithCredentialResult : ICommandWithResult
    {
        #region Members

        object Actor { get; set; }

        #endregion
    }
}
