namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Root of the namespace commands.
    /// </summary>
    public abstract class NamespaceCommand : ICommandBase
    {
    }
}
