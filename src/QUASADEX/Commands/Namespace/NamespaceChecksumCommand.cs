namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Computes the checksum of the object at Location and gives a NamespaceChecksumResult.
    /// </summary>
    public class NamespaceChecksumCommand : NamespaceCommand, ICommandWithResult
    {
        public object Location;

        public bool ValidateContent;
    }
}
