namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Has the namespace manager insert IO as a proxy and gives a handle to it.
    /// </summary>
    public class NamespaceIoRegister : NamespaceCommand, ICommandWithResult
    {
        public DORLERIA.INamespaceIO IO;
    }
}
