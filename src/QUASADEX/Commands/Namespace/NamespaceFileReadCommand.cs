using QUASADEX.StereoTypes;

namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Opens the file at Location for reading and gives its stream.
    /// </summary>
    public class NamespaceFileReadCommand : NamespaceCommand, ICommandWithResult
    {
        public object Location;

        public StreamOpenMode OpenMode;

        /// <summary>
        /// The stream given does not close the file when it is disposed.
        /// </summary>
        public bool SuppressDisposal;
    }
}
