namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result can be shown as a table.
    /// </summary>
    public interface ICommandWithTableViewSupport
    {
    }
}
