/*
 * Runs a built SQL query and turns its rows into instances of a record type. Apply first fills
 * Pagination, optionally from a count query, and then executes the main query. For each result
 * set, BuildMap builds a column-to-member map, and every row is copied into a new record created
 * through the type's parameterless constructor. Failures are logged with the SQL text and
 * rethrown.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Common;
using Common.Data;
using Common.Data.Mappings;
using QUASADEX.Commands;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Database.Parameters;
using QUASADEX.Commands.Database.Results;
using QUASADEX.Database;
using QUASADEX.Database.Mappings;

using QUASADEX.Extensions;

namespace QUASADEX.Database
{
    public class SqlQueryApplicator
    {
        public override string ToString() => GetType().Name;

        protected virtual bool ShowSQL => ClassTrace.IsTraceEnabled(typeof(SqlQueryApplicator));

        /// <summary>
        /// Compiled only into DEBUG builds, and even there it logs only when tracing is enabled for
        /// this class.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(string message, params object[] data)
        {
            if (ShowSQL)
            {
                Log.CreateDebug()
                   .WithHeader("[{0,-30}] {1}", this, message)
                   .WithData(data)
                   .Submit();
            }
        }

        /// <summary>
        /// Each Apply call sets this and the next call overwrites it, so it describes only the most
        /// recent query. It is null when the builder has no pagination.
        /// </summary>
        public RecordSetPaginationResult Pagination { get; private set; }

        public IEnumerable<RecordType> Apply<RecordType>(DbCommandContext db, SqlQueryBuilder builder)
        {
            // Every record is created as RecordType, so OfType only narrows the element type and
            // keeps every row.
            return Apply(db, builder, typeof(RecordType)).OfType<RecordType>();
        }

        public IEnumerable<object> Apply(DbCommandContext db, SqlQueryBuilder builder, Type recordtype)
        {
            List<object> records = new List<object>();

            try
            {
                var rpp = builder.Pagination;

                if (rpp != null)
                {
                    Pagination = new RecordSetPaginationResult();
                    Pagination.Top = rpp.Top;
                    Pagination.Skip = rpp.Skip;

                    Pagination.IsSorted = builder.OrderBy != null;
                    Pagination.IsFiltered = builder.IsFiltered;

                    if (builder.EnableCountQuery)
                    {
                        // The count query runs before the main query on the same command, and its
                        // scalar is cast directly to int.
                        db.PrepareSQL(builder.SqlCountText);

                        Pagination.Total = (int)db.Command.ExecuteScalar();
                    }

                    else
                    {
                        // Without a count query, Total is set to a fixed value rather than a
                        // counted one.
                        Pagination.Total = 10000; 
                    }
                }

                else
                {
                    Pagination = null;
                }

                Trace("M3868-05: SQL query [" + recordtype.Name + "]:", builder.SqlText);

                db.PrepareSQL(builder.SqlText);

                using (var reader = db.Command.ExecuteReader())
                {
                    // The map is rebuilt for each result set because the field types are read from
                    // the current reader.
                    do
                    {
                        var map = BuildMap(builder, reader, recordtype);

                        var fieldcount = reader.FieldCount;

                        while (reader.Read())
                        {
                            object record = Activator.CreateInstance(recordtype);

                            for (int i = 0; i < fieldcount; i++)
                            {
                                map[i].Apply(reader, record);
                            }

                            records.Add(record);
                        }
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception e)
            {
                Log.CreateWarning()
                   .WithHeader("M3536-01: SQL query [" + builder + "] failed [" + e.GetType().Name + "]:")
                   .WithExceptionData(e)
                   .WithData(builder.SqlText)
                   .Submit();

                // A bare throw keeps the original stack trace after the warning has been logged.
                throw;
            }

            return records;
        }

        private Mapping[] BuildMap(SqlQueryBuilder builder, IDataReader reader, Type recordtype)
        {
            var map = new List<Mapping>();

            // Computed columns are removed before numbering, so reader ordinal i is matched to the
            // i-th non-computed column. The mapping therefore assumes the SQL text selects those
            // columns in the same order.
            var columns = builder.Columns.Where(c => !c.IsComputed).ToArray();

            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i];

                // MemberPath takes precedence over Name. Only the first dotted segment picks the
                // member: "Owner.Name" looks up Owner, while the factory below receives the whole
                // path.
                var property_expr = column.MemberPath ?? column.Name;

                var path = property_expr.Split('.');

                //
                // Ignore computed/stored expression values.
                // These will be instantiated using automatic property supply mechanisms.
                //

                if (column.IsComputed)
                {
                }

                else
                {
                    var member = recordtype.GetDataMember(path[0]);

                    Mapping mapping;

                    // A column's own Mapping takes priority. Otherwise, a byte[] column bound to a
                    // member assignable to BinaryIdentifier is read as a SessionIdentifier, and
                    // every other case goes to SqlColumnMappingFactory by field type.
                    if (column.Mapping != null)
                    {
                        mapping = new CustomMapping(member, i, column.Mapping);
                    }

                    else
                    {
                        var fieldtype = reader.GetFieldType(i);

                        if (fieldtype == typeof(byte[]) && typeof(BinaryIdentifier).IsAssignableFrom(member.Type))
                        {
                            mapping = new BinaryToSessionIdentifierMapping { Member = member, Index = i };
                        }
                        
                        else
                        {
                            mapping = SqlColumnMappingFactory.BuildColumnMapping(recordtype, path, i, fieldtype);
                        }
                    }

                    map.Add(mapping);
                }
            }

            return map.ToArray();
        }
    }
}
