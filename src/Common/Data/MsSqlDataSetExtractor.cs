/*
 * Loads the base tables of a SQL Server database into a new DataSet, one DataTable per table. An
 * optional name filter limits which tables are read. The table list comes from the connection's
 * schema, and views are dropped by keeping only "BASE TABLE" entries. Each table is filled with
 * SELECT * over the one open connection, in order of name and then schema.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.Data
{
    public static class MsSqlDataSetExtractor
    {
        public static DataSet ReadDatabase(string connectionstring, string tablenamefilter = null, string datasetname = null)
        {
            var dataset = new DataSet(datasetname ?? "ExtractorDataSet");

            // A null filter matches every table name.
            var filter = tablenamefilter != null ? WildcardFactory.BuildWildcardsFromList(tablenamefilter) : new Regex(".*");

            using (var conn = new SqlConnection(connectionstring))
            {
                conn.Open();

                var schema = conn.GetSchema("Tables");
                var tables = schema.Rows.Cast<DataRow>()
                                    .Where(r => string.Equals(r["TABLE_TYPE"].ToString(), "BASE TABLE", StringComparison.OrdinalIgnoreCase))
                                    .Select(r => new { Schema = (string)r["TABLE_SCHEMA"], Name = (string)r["TABLE_NAME"] })
                                    .Where(t => filter.IsMatch(t.Name))
                                    .OrderBy(t => t.Name).ThenBy(t => t.Schema)
                                    .ToList();

                foreach (var entry in tables)
                {
                    var tableName = entry.Name;
                    // Closing brackets are doubled inside the bracketed identifiers, e.g. a]b
                    // becomes [a]]b], so such a name still reads as one identifier.
                    using (var adapter = new SqlDataAdapter($"SELECT * FROM [{entry.Schema.Replace("]", "]]")}].[{tableName.Replace("]", "]]")}]", conn))
                    {
                        // When the same name exists in several schemas, e.g. dbo.Orders and
                        // sales.Orders, the schema becomes the DataTable namespace. Without it,
                        // adding a second table with the same name to the DataSet would fail.
                        var table = tables.Count(x => x.Name == tableName) > 1 ? new DataTable(tableName, entry.Schema) : new DataTable(tableName);
                        adapter.Fill(table);
                        dataset.Tables.Add(table);
                    }
                }
            }

            return dataset;
        }
    }
}
