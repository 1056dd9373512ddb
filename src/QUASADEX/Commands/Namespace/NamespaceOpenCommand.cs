namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Opens a namespace handle on Locator; with OpenAlways a handle to a missing object is given
    /// too.
    /// </summary>
    public class NamespaceOpenCommand : NamespaceCommand, ICommandWithResult
    {
        public object Locator;

        public bool OpenAlways;
    }
}
