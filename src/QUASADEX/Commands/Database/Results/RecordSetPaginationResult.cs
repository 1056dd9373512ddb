namespace QUASADEX.Commands.Database.Results
{
    /// <summary>
    /// The page a record set result holds, with the full number of records and whether they were
    /// sorted or filtered.
    /// </summary>
    public class RecordSetPaginationResult
    {
        public int Top;

        public int Skip;

        public int Total;

        public bool IsSorted;

        public bool IsFiltered;
    }
}
