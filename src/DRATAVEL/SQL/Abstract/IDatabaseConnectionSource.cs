using System;
using System.Data;

namespace DRATAVEL.SQL.Abstract
{
  /// <summary>
  /// Will provide access to a connection factory.
  /// </summary>
  public interface IDatabaseConnectionSource
  {
    /// <summary>
    /// Gets the connection factory.
    /// </summary>
    Func<IDbConnection> ConnectionFactory { get; }
  }
}
