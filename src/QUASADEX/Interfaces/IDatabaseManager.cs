/*
 * Handle object that opens SQL database handles from qualified end-point descriptors, reports the
 * status of databases, and hands out backup agents for a handle and catalog.
 */
using QUASADEX.Commands.Database;
using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    public interface IDatabaseManager
        : IHandleObject

    {
        #region Members

        DatabaseStatusCollection
        GetStatusCollection();

        IDatabaseHandle
        OpenSQL(IExecutionContext ec, QualifiedDatabaseEndPointDescriptor ep);

        /// <summary>
        /// Takes the handle explicitly, so an agent can be obtained for any open database.
        /// </summary>
        IDatabaseBackupAgent
        GetBackupAgent(IExecutionContext ec, IDatabaseHandle handle, string catalogname);

        #endregion
    }
}
