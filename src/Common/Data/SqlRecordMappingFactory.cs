/*
 * Builds and caches per-column mappings from a data reader's columns to the members of a record
 * type, using SqlColumnMappingFactory for each column. The cache is a static dictionary guarded by
 * a lock.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;

using Common.Data.Mappings;

namespace Common.Data;

public class SqlRecordMappingFactory
{
    /// <summary>
    /// Mappings are cached by recordtype and by the column names and types from startindex on.
    /// Queries with the same columns share one array per recordtype.
    /// </summary>
    public static Mapping[] GetRecordMapping(IDataReader reader, System.Type recordtype, int startindex = 1)
    {
        string fieldsetkey = recordtype.AssemblyQualifiedName + "|" + GetFieldSetKey(reader, startindex);
        Mapping[] mappings;

        lock (_cache)
            if (!_cache.TryGetValue(fieldsetkey, out mappings))
                _cache[fieldsetkey] = mappings = CreateMapping(reader, recordtype, startindex);

        return mappings;
    }

    private static Mapping[] CreateMapping(IDataReader reader, System.Type recordtype, int startindex = 1)
    {
        // The array has one slot per reader column. Slots before startindex and slots for
        // unmatched columns stay null, so callers must skip nulls; with startindex 1, column 0 is
        // never mapped.
        var mappings = new Mapping[reader.FieldCount];

        for (int i = startindex; i < reader.FieldCount; ++i) {
            string column_name = reader.GetName(i);
            System.Type column_type = reader.GetFieldType(i);

            var member = recordtype.TryGetDataMember(column_name);

            // Unmatched columns are logged only when the array is first built, because later
            // queries with the same key are served from the cache.
            if (null != member)
                mappings[i] = SqlColumnMappingFactory.BuildColumnMapping(column_type, member, i);
            else
                Log.CreateWarning().WithHeader($"W4456-05: record [{recordtype.Name}] field {column_name.Quote()} was not mapped; ignored.").Submit();
        }

        return mappings;
    }

    private static string GetFieldSetKey(IDataReader reader, int startindex)
    {
        int n = reader.FieldCount;
        var result = new StringBuilder();

        // Key entries look like "(Name:System.String)", so the same names in another order or with
        // other types get a separate cache entry.
        for (int i = startindex; i < n; ++i)
            result.AppendFormat("({0}:{1})", reader.GetName(i), reader.GetFieldType(i));

        return result.ToString();
    }

    static readonly Dictionary<string, Mapping[]> _cache = new ();
}
