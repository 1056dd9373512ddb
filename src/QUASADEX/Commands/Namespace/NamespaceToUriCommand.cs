namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Gives the URL of Argument in Scope.
    /// </summary>
    public class NamespaceToUriCommand : NamespaceCommand, ICommandWithResult
    {
        public object Argument;

        public StereoTypes.UriScope Scope;
    }
}
