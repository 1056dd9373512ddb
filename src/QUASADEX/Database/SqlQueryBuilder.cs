using System;
using System.Collections.Generic;
using QUASADEX.Commands.Database.Parameters;

namespace QUASADEX.Database
{
    /// <summary>
    /// A record set query as the applicator runs it: the SQL text, the count query that gives the
    /// total of a paginated request, and the columns the SELECT lists, in reader order.
    /// </summary>
    public class SqlQueryBuilder
    {
        public string SqlText;

        public string SqlCountText;

        public bool EnableCountQuery;

        public RecordSetPaginationParameters Pagination;

        public object OrderBy;

        public bool IsFiltered;

        public List<Column> Columns = new List<Column>();

        /// <summary>
        /// A column of the SELECT: the member it fills (MemberPath, else Name), and an optional
        /// conversion of its value. Computed columns are not read.
        /// </summary>
        public class Column
        {
            public string Name;

            public string MemberPath;

            public bool IsComputed;

            public Func<object, object> Mapping;
        }
    }
}
