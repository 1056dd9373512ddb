using System;
using System.Data;


using QUASADEX.Commands.Database;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Represents a database connection with an underlying namespace
    ///
    /// Implemented by all services that are exposed as database mountest
    ///
    /// </summary>
    public interface IDatabaseHandle : IHandle, IObjectWithExecutionTarget, IServiceProvider
    {
        #region Members

        /// <summary>
        /// Connection string the handle was opened with.
        /// </summary>
        string ConnectionString { get; }

        string
        URI { get; }

        /// <summary>
        /// Returns a connection for ADO.NET calls.
        /// </summary>
        IDbConnection
        GetConnection();

        DatabaseStatusResult
        GetStatus();
        #endregion
    }
}
