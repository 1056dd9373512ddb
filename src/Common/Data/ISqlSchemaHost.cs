/*
 * Describes the database side the schema installer drives; object types are bit flags, so a
 * combined set can be checked in one IsSchemaObjectTypeSupported call.
 */
using System;
using System.Data;

namespace Common.Data
{
  public interface ISqlSchemaHost
  {
    string ProductName { get; }

    bool IsSchemaObjectTypeSupported(SqlSchemaObjectType sotype);
    bool IsSchemaObjectInstalled(SqlSchemaObjectType sotype, string name);

    void InstallSchemaObject(SqlSchemaObjectType sotype, string name, string sql, bool update);
    void InstallUpgradeScript(string sql);

    IDbConnection GetConnection();
  }

  [Flags]
  public enum SqlSchemaObjectType
  {
    none = 0,
    table = 1,
    procedure = 2,
    function = 4,
    view = 8,
  }
}
