/*
 * Turns a connection string into a qualified database end-point descriptor, the same type that
 * IDatabaseManager.OpenSQL accepts.
 */
using QUASADEX.Commands.Database;
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Interfaces
{
    [ObjectFactory] public interface IConnectionStringParser
    {
        #region Members

        QualifiedDatabaseEndPointDescriptor
        ParseConnectionString(string cs);

        #endregion
    }
}
