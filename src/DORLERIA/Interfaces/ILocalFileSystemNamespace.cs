using DORLERIA.Changes;
using DORLERIA.Namespaces;
using Common;

namespace DORLERIA.Interfaces
{
    /// <summary>
    /// A namespace backed by the local file system.
    /// </summary>
    [ObjectFactory]
    public interface ILocalFileSystemNamespace : INamespace
    {
        // add the base path to this interface
        string BasePath { get; }

        event DORLERIA.Content.ContentResolutionEventHandler ContentResolution;

        /// <summary>
        /// Open the named file into the change-set; return the remaining path.
        /// </summary>
        INamespace Open(string path, out string[] remainder);
    }
}
