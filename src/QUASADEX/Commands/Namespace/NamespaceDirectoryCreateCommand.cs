namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Creates the directory Container names and gives its handle.
    /// </summary>
    public class NamespaceDirectoryCreateCommand : NamespaceCommand, ICommandWithResult
    {
        public object Container;
    }
}
