namespace QUASADEX.Commands.Database.Results
{
    /// <summary>
    /// The page of a record set that was returned.
    /// </summary>
    public class RecordSetPaginationResult
    {
    }
}
