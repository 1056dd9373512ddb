namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Writes Content to the file at Location and gives a NamespaceWriteResult.
    /// </summary>
    public class NamespaceFileWriteCommand : NamespaceCommand, ICommandWithResult
    {
        public object Location;

        public object Content;

        public bool ReplaceExisting;
    }
}
