/*
 * Result of DbConnectionFactory.GetBinding: the provider, its types, a connection factory and the
 * reduced connection string.
 */
using System;
using System.Data;

namespace Common.Data;

public class DatabaseBinding
{
    public string ConnectionString;
    public Type ConnectionClassType;
    public Func<IDbConnection> Factory;
    public string Provider;
    public Type SchemaHostType;
}
