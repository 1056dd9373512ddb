namespace QUASADEX.Commands.Database
{
    /// <summary>
    /// Describes the header of one column of a rendered table.
    /// </summary>
    public class ColumnHeaderDescriptor
    {
    }
}
