namespace QUASADEX.Commands.Database.Parameters
{
    /// <summary>
    /// Which records of a record set to return.
    /// </summary>
    public class RecordSetFilteringParameters
    {
    }
}
