/*
 * Moves a database backup out to a destination namespace with Push and in from a source namespace
 * with Pull, both under an execution context.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Database;

using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Interfaces
{
    public interface IDatabaseBackupAgent
    {
        #region Members

        object Push(IExecutionContext ec, INamespaceHandle destination);
        /// <summary>
        /// Mirrors Push, and both return untyped objects.
        /// </summary>
        object Pull(IExecutionContext ec, INamespaceHandle source);
        #endregion
    }
}
