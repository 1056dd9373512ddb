namespace QUASADEX.Commands
{
    /// <summary>
    /// Root of every command class; a command type set lists the types that derive from it.
    /// </summary>
    public interface ICommandBase
    {
    }
}
