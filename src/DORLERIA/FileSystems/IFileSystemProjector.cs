/*
 * Declares a file-system view addressed by path strings, covering directory creation, file
 * listing, change stats, deletion and opening streams. It also exposes its collection name,
 * default repository, namespace IO and URI.
 */
using DORLERIA.Changes;
using System.Collections.Generic;
using System.IO;

namespace DORLERIA.FileSystems;

public interface IFileSystemProjector
{
    string CollectionName { get; }

    IRepositoryLocator DefaultRepository { get; }

    INamespaceIO IO { get; }
    string URI { get; }

    void CreateDirectory(string pathspec);
    IEnumerable<string> GetFiles(string pathspec);
    Change Stats(string pathspec);
    void Delete(string pathspec);
    /// <summary>
    /// When omitted, mode and access default to open-or-create with read-write access.
    /// </summary>
    Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite);
}
