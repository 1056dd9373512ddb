/*
 * Implements ISqlSchemaHost for SQL Server. It checks whether named objects exist and creates or
 * alters tables, views, functions and procedures. Each call opens its own SqlConnection from the
 * stored connection string and disposes it when done.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Common.Data;

public class MsSqlSchemaHost: ISqlSchemaHost
{
    // INTERFACE
    public string ConnectionString { get; set; }
    public string ProductName => "MSSQL";

    public MsSqlSchemaHost(string cs)
    {
        ConnectionString = cs;
    }

    public IDbConnection GetConnection()
    {
        var connection = new SqlConnection(ConnectionString);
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
            // The lookup matches on name alone, so sotype is not checked and an object of another
            // kind with that name also counts as installed.
            command.CommandText = "select xtype from sysobjects where name = @name";
            command.AddParameter("@name", name);

            using (var reader = command.ExecuteReader())
                return reader.Read();
        }
    }

    public void InstallSchemaObject(SqlSchemaObjectType sotype, string name, string sql, bool update)
    {
        if (update && sotype == SqlSchemaObjectType.table)
            throw new InvalidOperationException($"E5135-06: cannot update table [{name}].");

        // The statement is built from the enum name, so procedure with update false gives "CREATE
        // PROCEDURE", then the quoted name, then the body. Tables can only be created, never
        // altered.
        sql = $"{(update ? "ALTER" : "CREATE")} {sotype.ToString().ToUpper()} {name.SQLIDQuote()} {sql}";

        using (var connection = GetConnection())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;

            command.ExecuteNonQuery();
        }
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
