/*
 * Exposes a binary call identifier and an authentication context for the current call.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Publication;

using Security.Interfaces.Authentication;


namespace QUASADEX.Interfaces
{
    public interface IExecutionContextSecurity
    {
        #region Members

        BinaryIdentifier
        CallIdentifier { get; }

        IAuthenticationContext2
        CallAC { get; }

        #endregion
    }
}
