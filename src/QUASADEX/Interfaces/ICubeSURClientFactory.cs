/*
 * Opens a SUR client under a parent execution target for a given actor and service URL.
 */
using QUASADEX.Commands;
using Common;

using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface ICubeSURClientFactory
    {
        #region Definiftions

        #endregion

        #region Members

        /// <summary>
        /// The actor is untyped, while the parent must be an execution target.
        /// </summary>
        ICubeSURClient
        Open(IExecutionTarget parent, object actor, string url);

        #endregion
    }
}
