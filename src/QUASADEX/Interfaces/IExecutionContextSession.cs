using QUASADEX.Interfaces;

using QUASADEX.Commands;
using Common;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Exposed by Command interpreter sessions
    /// </summary>
    public interface IExecutionContextSession : IExecutionContext, IContextOperation
    {
        /// <summary>
        /// Identity of the caller of the session.
        /// </summary>
        IIdentityReference GetCaller();

    }
}
