/*
 * Exposes a principal handle for an execution context.
 */
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Common;


namespace QUASADEX.Interfaces
{
    public interface IExecutionContextPrincipal
    {
        #region Members

        IPrincipalHandle Principal { get; }

        #endregion
    }

}
