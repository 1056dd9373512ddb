/*
 * Extends IDatabaseFactory with creating a database handle for an execution target and a qualified
 * endpoint.
 */
using QUASADEX.Commands.Database;

namespace QUASADEX.Interfaces.Factory
{
    public interface ISqlDatabaseFactory : IDatabaseFactory
    {
        IDatabaseHandle Create(IExecutionTarget et, QualifiedDatabaseEndPointDescriptor ep);
    }
}
