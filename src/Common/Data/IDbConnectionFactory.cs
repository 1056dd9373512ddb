/*
 * Declares one way to get database connections: GetConnection.
 */
using System.Data;

namespace Common.Data
{
  public interface IDbConnectionFactory
  {
    IDbConnection GetConnection();
  }
}
