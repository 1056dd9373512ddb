/*
 * Catalog group handle that reports whether it can be or has been modified, lists manifest
 * signers, takes publication elements and commits changes.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using Security;

namespace QUASADEX.Interfaces
{

public interface ICatalogGroupHandle : IGroupHandle
{
    bool CanModify { get; }
    bool IsModified { get; }
    IEnumerable<IIdentityReference> ManifestSigners { get; }
    void AddPublicationElement(object element);
    void CommitChanges();
}

}
