namespace QUASADEX.Commands.Database
{
    /// <summary>
    /// Describes one column of a rendered table; TableRenderingControlData carries a list of them.
    /// </summary>
    public class ColumnDescriptor
    {
    }
}
