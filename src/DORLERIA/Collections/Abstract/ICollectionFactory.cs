/*
 * Factory contract that supplies, for a collection entry, its default security context and its
 * file system projector.
 */
using System.Security.Cryptography;

using DORLERIA.FileSystems;
using Security.Context;

namespace DORLERIA.Collections.Abstract
{
    interface ICollectionFactory
    {
        ISecurityContext GetDefaultSecurityContext(CollectionEntry entry);
        IFileSystemProjector CreateFileSystem(CollectionEntry entry);
    }
}
