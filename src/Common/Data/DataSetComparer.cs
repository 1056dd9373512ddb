/*
 * Compares two DataSets and returns readable difference messages. It first reports tables found in
 * only one set, then, for each table they share, columns found in only one and then rows found in
 * only one. Rows are compared as whole values, so row order does not matter.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Common.Data
{
    public static class DataSetComparer
    {
        public static IEnumerable<string> Compare(DataSet a, DataSet b)
        {
            var diffs = new List<string>();

            // Names are sorted, so the missing-table messages and the shared-table loop follow
            // alphabetical order; Except and Intersect keep the order of the first list.
            var aTables = a.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n).ToList();
            var bTables = b.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n).ToList();

            foreach (var tbl in aTables.Except(bTables)) diffs.Add($"Table {tbl} missing in B");
            foreach (var tbl in bTables.Except(aTables)) diffs.Add($"Table {tbl} missing in A");

            foreach (var tbl in aTables.Intersect(bTables))
            {
                var at = a.Tables[tbl];
                var bt = b.Tables[tbl];

                var aCols = at.Columns.Cast<DataColumn>().Select(c => c.ColumnName).OrderBy(n => n).ToList();
                var bCols = bt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).OrderBy(n => n).ToList();

                foreach (var col in aCols.Except(bCols)) diffs.Add($"Column {tbl}.{col} missing in B");
                foreach (var col in bCols.Except(aCols)) diffs.Add($"Column {tbl}.{col} missing in A");

                // Each row becomes one string of its values in column order, e.g. 1 and "x" give
                // "1|x". The hash set drops duplicates, so a row that appears twice in A and once
                // in B is not reported.
                var aRows = at.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToHashSet();
                var bRows = bt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToHashSet();

                foreach (var row in aRows.Except(bRows)) diffs.Add($"Row in {tbl} missing in B: {row}");
                foreach (var row in bRows.Except(aRows)) diffs.Add($"Row in {tbl} missing in A: {row}");
            }

            return diffs;
        }
    }
}
