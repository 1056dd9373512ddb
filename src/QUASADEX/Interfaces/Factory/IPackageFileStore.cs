/*
 * Extends IChangeSetStoreWithStorage with a read-only PublicationDescriptor manifest and a Boolean
 * test against an IQualifier.
 */
using System;

using Security;

using DORLERIA;

using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IPackageFileStore : IChangeSetStoreWithStorage
    {
        PublicationDescriptor Manifest { get; }

        Boolean MatchQualifier(IQualifier qualifier);
    }
}
