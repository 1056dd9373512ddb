using System;
using System.Data;

namespace Common.Data;

/// <summary>
/// PostgreSQL schema host. Names are unquoted (folded to lower case) and procedures are functions.
/// Each operation opens a new connection and disposes it when done.
/// </summary>
public class PgSqlSchemaHost: ISqlSchemaHost
{
    // INTERFACE
    public string ConnectionString { get; set; }
    public string ProductName => "PGSQL";

    public PgSqlSchemaHost(string cs)
    {
        ConnectionString = cs;
    }

    public IDbConnection GetConnection()
    {
        var connection = new PgSqlConnection { ConnectionString = ConnectionString };
        connection.Open();

        return connection;
    }

    public bool IsSchemaObjectTypeSupported(SqlSchemaObjectType sotype)
    {
        var supported = SqlSchemaObjectType.table | SqlSchemaObjectType.view | SqlSchemaObjectType.function | SqlSchemaObjectType.procedure;

        // no additional bits
        return 0 == (sotype & ~supported);
    }

    public bool IsSchemaObjectInstalled(SqlSchemaObjectType sotype, string name)
    {
        using (var connection = GetConnection())
        using (var command = connection.CreateCommand())
        {
            // As on SQL Server, an object of any type with the same name counts as installed.
            command.CommandText = "select 1 where to_regclass(@name) is not null or exists (select 1 from pg_proc where proname = lower(@name) and pronamespace = current_schema()::regnamespace)";
            command.AddParameter("@name", name);

            using (var reader = command.ExecuteReader())
                return reader.Read();
        }
    }

    public void InstallSchemaObject(SqlSchemaObjectType sotype, string name, string sql, bool update)
    {
        // Tables are only ever created. ALTER TABLE cannot be built this way.
        if (update && sotype == SqlSchemaObjectType.table)
            throw new InvalidOperationException($"E5135-06: cannot update table [{name}].");

        // A procedure is a function returning its result sets as cursors. CREATE OR REPLACE
        // refuses a changed result type, and a changed parameter list would make an overload, so
        // an update drops the function first.
        if (sotype == SqlSchemaObjectType.table || sotype == SqlSchemaObjectType.view)
            sql = $"CREATE {(update ? "OR REPLACE " : "")}{sotype.ToString().ToUpper()} {name} {sql}";
        else
            sql = $"{(update ? $"DROP FUNCTION IF EXISTS {name}; " : "")}CREATE FUNCTION {name} {sql}";

        InstallUpgradeScript(sql);
    }

    public void InstallUpgradeScript(string sql)
    {
        using (var connection = GetConnection())
        using (var command = connection.CreateCommand())
        {
            command.CommandType = CommandType.Text;
            command.CommandText = sql;

            command.ExecuteNonQuery();
        }
    }
}
