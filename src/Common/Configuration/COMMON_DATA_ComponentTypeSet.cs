/*
 * Supplies, through ITypeSet, a fixed list of fifteen types from the Common.Data namespaces,
 * covering connection, command, reader, schema-installation and mapping code.
 */
using System;
using System.Collections.Generic;


namespace Common.Configuration
{
  public class COMMON_DATA_ComponentTypeSet : ITypeSet
  {
    static Type[] _types = new Type[]
    {
        typeof(Common.Data.IDbConnectionFactory),
        typeof(Common.Data.DbConnectionFactory),
        
        typeof(Common.Data.DbProviderDetector),
        typeof(Common.Data.DbCommandContext),
        
        typeof(Common.Data.IDbCommandExtensions),
        typeof(Common.Data.IDbDataReaderExtensions),
        typeof(Common.Data.IDbCommandQueryPlan),

        typeof(Common.Data.SqlSchemaTemplate),
        typeof(Common.Data.SqlSchemaInstaller),
        typeof(Common.Data.SqlSchemaObjectReader),
        typeof(Common.Data.MsSqlSchemaHost),
        typeof(Common.Data.SqlColumnMappingFactory),
        typeof(Common.Data.Mappings.CustomMapping),
        typeof(Common.Data.SqlRecordMappingFactory),
        typeof(Common.Data.CsvToTableReader)
    };

    /// <summary>
    /// Returns the shared static array itself, not a copy, so every instance yields the same
    /// fifteen entries in declaration order.
    /// </summary>
    public IEnumerable<Type> GetTypes() { return _types; }
  }

}
