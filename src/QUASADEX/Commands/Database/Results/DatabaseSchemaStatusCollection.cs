/*
 * Exposes the schema status results as records.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Database.Results
{
    [HtmlConverter("DatabaseToHtmlConverter")]
    public class DatabaseSchemaStatusCollection : RecordSource<DatabaseSchemaStatusResult>
    {
        public DatabaseSchemaStatusResult[] Results;

        /// <summary>
        /// Returns the Results array itself, so it yields null if Results was never assigned.
        /// </summary>
        public override IEnumerable<object> GetRecords() => this.Results;
    }
}
