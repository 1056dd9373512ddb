namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Gets the namespace manager of the execution target; carries no data.
    /// </summary>
    public class NamespaceManagerGetCommand : NamespaceCommand
    {
    }
}
