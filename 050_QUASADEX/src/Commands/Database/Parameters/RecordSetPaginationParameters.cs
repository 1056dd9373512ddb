namespace QUASADEX.Commands.Database.Parameters
{
    /// <summary>
    /// Which page of a record set to return.
    /// </summary>
    public class RecordSetPaginationParameters
    {
    }
}
