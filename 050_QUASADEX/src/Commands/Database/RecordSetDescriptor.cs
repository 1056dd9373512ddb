namespace QUASADEX.Commands.Database
{
    /// <summary>
    /// Describes a record set.
    /// </summary>
    public class RecordSetDescriptor
    {
    }
}
