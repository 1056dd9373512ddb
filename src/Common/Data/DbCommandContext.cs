/*
 * Owns one IDbCommand and, optionally, its connection. It groups the work done around that
 * command: preparing text or stored-procedure calls, adding parameters, keeping at most one
 * transaction on the command, and rendering it for debug output. The constructor chosen sets
 * ownership. A context built from a connection creates and owns its command, and by default the
 * connection too. One built from an existing command, or cloned from another context, holds no
 * connection and owns the command only if told to.
 */
using System;
using System.Data;
using System.Text;

namespace Common.Data;
/// <summary>
/// Wraps one command, and optionally its connection. Dispose rolls back any transaction still open
/// on a command this context disposes.
/// </summary>
public class DbCommandContext: IDisposable
{
    public IDbCommand Command => _cmd;

    // create new command
    public DbCommandContext(IDbConnection c, bool closeondispose = true)
    {
        (_c, _closeconnectionondispose) = (c, closeondispose);
        _cmd = _c.CreateCommand();
        _closecommandondispose = true;
    }

    // use existing command
    public DbCommandContext(IDbCommand cmd, bool closeondispose = false)
    {
        // Throws without a parameter name when cmd is null. The connection field stays null here,
        // so closeondispose governs only the command.
        _cmd = cmd ?? throw new ArgumentNullException();
        _closecommandondispose = closeondispose;
    }

    // clone
    public DbCommandContext(DbCommandContext other)
    {
        // The clone shares the other context's command but never disposes it, so cleanup stays
        // with the original context.
        _cmd = other.Command;
        _closecommandondispose = false;
    }

    public string ToDebugString()
    {
        var result = new StringBuilder();
        result.Append(_cmd.CommandText);
        foreach (IDataParameter p in _cmd.Parameters) {
            result.AppendLine();
            object value = p.Value;
            if (value is string string_value) {
                // Strings longer than 64 characters are cut to their first 64, quoted and followed
                // by " ...". Byte arrays go through ToHex(0, 32) with a "0x" prefix. A default
                // DateTime is shown as NULL, which matches how AddDateTimeParameter stores it.
                if (64 < string_value.Length)
                    value = string_value.Substring(0, 64).Quote() + " ...";
                else
                    value = string_value.Quote();
            }
            else if (value is byte[] binary_value) {
                string_value = "0x" + binary_value.ToHex(0, 32);
                value = string_value;
            }
            else if (value is DateTime datetime_value) {
                if (default != datetime_value)
                    value = datetime_value.ToString("O").Quote();
                else
                    value = "NULL";
            }
            else if (null == value || DBNull.Value == value)
                value = "NULL";

            result.AppendFormat("  @{0,-24} =  /* {1,-20} */ {2} ,", p.ParameterName, p.DbType, value);
        }

        return result.ToString();
    }

    /*==========================================================================
      IDISPOSABLE
     */
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed) {
            _disposed = true;

            // The finally block still disposes the command and the connection when the rollback
            // throws.
            try {
                if (_closecommandondispose)
                    RollbackTransaction();
            }
            finally {
                if (_closecommandondispose)
                    _cmd?.Dispose();

                if (_closeconnectionondispose)
                    _c?.Dispose();
            }
        }
    }

    /*==========================================================================
      API
     */
    public void BeginTransaction()
    {
        // Starts a transaction only if none is attached, so repeated calls keep using the open
        // one. The command must already have a connection.
        if (null == _cmd.Transaction)
            _cmd.Transaction = _cmd.Connection.BeginTransaction();
    }

    public void CommitTransaction()
    {
        if (null != _cmd.Transaction) {
            _cmd.Transaction.Commit();
            // Clearing Transaction lets BeginTransaction start a fresh one later and turns a
            // second Commit or Rollback into a no-op.
            _cmd.Transaction = null;
        }
    }

    public void RollbackTransaction()
    {
        if (null != _cmd?.Transaction) {
            _cmd.Transaction.Rollback();
            _cmd.Transaction = null;
        }
    }

    public void PrepareProcedure(string spname)
    {
        // Clearing parameters first lets one context run several commands in turn without
        // leftovers from the previous one.
        _cmd.Parameters.Clear();
        _cmd.CommandType = CommandType.StoredProcedure;
        _cmd.CommandText = spname;
    }

    public void PrepareSQL(string sql)
    {
        _cmd.Parameters.Clear();
        _cmd.CommandType = CommandType.Text;
        _cmd.CommandText = sql;
    }

    public IDbDataParameter AddParameter(string name, object value = null)
    {
        return _cmd.AddParameter(name, value);
    }

    public IDbDataParameter AddDateTimeParameter(string name, DateTime value = default)
    {
        // A default DateTime is stored as DBNull. Both branches force DateTime2, so the parameter
        // type is the same either way.
        if (default != value) {
            var result = _cmd.AddParameter(name, value);
            result.DbType = /* hard-coded */ DbType.DateTime2;

            return result;
        }
        else {
            var result = _cmd.AddParameter(name, DBNull.Value);
            result.DbType = /* hard-coded */ DbType.DateTime2;

            return result;
        }
    }

    /*--------------------------------------------------------------------------
      IMPLEMENTATION
     */
    readonly IDbConnection _c;
    readonly IDbCommand _cmd;
    readonly bool _closeconnectionondispose, _closecommandondispose;
    bool _disposed = false;
}
