namespace QUASADEX.Commands.Database.Parameters
{
    /// <summary>
    /// Describes a record set.
    /// </summary>
    public class RecordSetDescriptor
    {
    }
}
