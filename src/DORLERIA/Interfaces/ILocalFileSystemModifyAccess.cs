using System.IO;
using DORLERIA.Namespaces;

namespace DORLERIA.Interfaces
{
    /// <summary>
    /// A local file-system namespace whose files can be opened for modification.
    /// </summary>
    public interface ILocalFileSystemModifyAccess : ILocalFileSystemNamespace
    {
        /// <summary>
        /// Returns a stream for changing the file at path.
        /// </summary>
        Stream OpenModifyStream(string path);
    }
}
