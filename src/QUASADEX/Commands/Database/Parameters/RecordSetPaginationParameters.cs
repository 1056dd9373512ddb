namespace QUASADEX.Commands.Database.Parameters
{
    /// <summary>
    /// Which page of a record set to return: Skip records are passed over, then at most Top are
    /// returned.
    /// </summary>
    public class RecordSetPaginationParameters
    {
        public int Top;

        public int Skip;
    }
}
