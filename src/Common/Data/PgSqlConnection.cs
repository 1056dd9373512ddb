using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Common.Data;

/// <summary>
/// Npgsql connection, loaded by name, whose commands call PL/pgSQL functions as SqlClient calls
/// stored procedures.
/// </summary>
public class PgSqlConnection: IDbConnection
{
    static readonly Type ConnectionType = Assembly.Load("Npgsql").GetType("Npgsql.NpgsqlConnection", true);

    readonly IDbConnection _inner = (IDbConnection)Activator.CreateInstance(ConnectionType);

    public string ConnectionString { get => _inner.ConnectionString; set => _inner.ConnectionString = value; }
    public int ConnectionTimeout => _inner.ConnectionTimeout;
    public string Database => _inner.Database;
    public ConnectionState State => _inner.State;

    public IDbTransaction BeginTransaction() => _inner.BeginTransaction();
    public IDbTransaction BeginTransaction(IsolationLevel il) => _inner.BeginTransaction(il);
    public void ChangeDatabase(string name) => _inner.ChangeDatabase(name);
    public void Close() => _inner.Close();
    public IDbCommand CreateCommand() => new PgSqlCommand(this, _inner.CreateCommand());
    public void Open() => _inner.Open();
    public void Dispose() => _inner.Dispose();
}

/// <summary>
/// A null parameter value is sent as NULL and an enum as its number, as SqlClient does. A
/// procedure's results are read whole: a function returning SETOF refcursor gives one result set
/// per cursor, so records of several types come back as several result sets.
/// </summary>
public class PgSqlCommand: IDbCommand
{
    readonly IDbCommand _inner;

    public PgSqlCommand(IDbConnection connection, IDbCommand inner)
    {
        Connection = connection;
        _inner = inner;
    }

    public IDbConnection Connection { get; set; }
    public string CommandText { get => _inner.CommandText; set => _inner.CommandText = value; }
    public int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
    public CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
    public IDataParameterCollection Parameters => _inner.Parameters;
    public IDbTransaction Transaction { get => _inner.Transaction; set => _inner.Transaction = value; }
    public UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }

    public void Cancel() => _inner.Cancel();
    public IDbDataParameter CreateParameter() => _inner.CreateParameter();
    public void Prepare() => _inner.Prepare();
    public void Dispose() => _inner.Dispose();

    public int ExecuteNonQuery()
    {
        BindValues();
        return _inner.ExecuteNonQuery();
    }

    public object ExecuteScalar()
    {
        BindValues();
        return _inner.ExecuteScalar();
    }

    public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

    public IDataReader ExecuteReader(CommandBehavior behavior)
    {
        BindValues();
        if (CommandType != CommandType.StoredProcedure)
            return _inner.ExecuteReader(behavior);

        // Cursors live until the transaction ends: without the caller's, the call runs in its own.
        var own = null == _inner.Transaction ? (_inner.Transaction = _inner.Connection.BeginTransaction()) : null;
        try {
            var tables = new List<DataTable>();
            var cursors = new List<string>();

            using (var reader = _inner.ExecuteReader()) {
                if (1 == reader.FieldCount && "refcursor" == reader.GetDataTypeName(0))
                    while (reader.Read())
                        cursors.Add(reader.GetString(0));
                else
                    tables.Add(Load(reader));
            }

            if (0 < cursors.Count)
                using (var fetch = _inner.Connection.CreateCommand()) {
                    fetch.Transaction = _inner.Transaction;
                    fetch.CommandText = string.Join(";", cursors.Select(c => "FETCH ALL FROM \"" + c.Replace("\"", "\"\"") + "\""));

                    using (var reader = fetch.ExecuteReader())
                        do
                            tables.Add(Load(reader));
                        while (reader.NextResult());
                }

            own?.Commit();

            return new DataTableReader(tables.DefaultIfEmpty(new DataTable()).ToArray());
        }
        catch {
            own?.Rollback();
            throw;
        }
        finally {
            if (null != own)
                _inner.Transaction = null;
        }
    }

    void BindValues()
    {
        foreach (IDataParameter p in _inner.Parameters)
            p.Value = p.Value is Enum e ? Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType())) : p.Value ?? DBNull.Value;
    }

    static DataTable Load(IDataReader reader)
    {
        var table = new DataTable();

        // Columns of a row read by position may repeat a name; they are added unnamed.
        for (int i = 0; i < reader.FieldCount; ++i)
            table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? null : reader.GetName(i), reader.GetFieldType(i));

        var values = new object[reader.FieldCount];
        while (reader.Read()) {
            reader.GetValues(values);
            table.Rows.Add(values);
        }

        return table;
    }
}
