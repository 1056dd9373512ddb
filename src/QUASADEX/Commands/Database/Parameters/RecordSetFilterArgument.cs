namespace QUASADEX.Commands.Database.Parameters
{
    /// <summary>
    /// One argument of RecordSetFilteringParameters.
    /// </summary>
    public class RecordSetFilterArgument
    {
    }
}
