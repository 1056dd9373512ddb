/*
 * Creates, names, fills and attaches a command parameter in one call, then returns it so callers
 * can set its type.
 */
using System.Data;

namespace Common.Data;

public static class IDbCommandExtensions
{
    public static IDbDataParameter AddParameter(this IDbCommand cmd, string name, object value = null)
    {
        IDbDataParameter parameter = cmd.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        cmd.Parameters.Add(parameter);

        return parameter;
    }
}
