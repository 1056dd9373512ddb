/*
 * Exception type that carries a message and an optional inner exception, nothing more.
 */
using System;

namespace Common.Data;

public class SqlSchemaException: Exception
{
    public SqlSchemaException(string message, Exception? inner = null): base(message, inner)
    {
    }
}
