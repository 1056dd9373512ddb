/*
 * Holds two content type sets that do not refer to each other. ContentReferenceTypeSet lists the
 * qualifier, storage locator, stream locator, content reference and related identifier types.
 * ContentSpecifierTypeSet lists ContentType together with the content specifier types. The first
 * builds a new array on each GetTypes call, while the second returns one static array.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Commands.Storage.Locators.Streams;
using QUASADEX.Commands.Catalog;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Content.Parameters;

namespace QUASADEX.Configuration.CommandTypeSets
{
    [GeneratorIgnore]
    public class ContentReferenceTypeSet : ITypeSet
    {
        /// <summary>
        /// A fresh array of forty-five entries is allocated on every call, so each caller gets its
        /// own copy, and writing into one copy does not affect the next call. PackageVersionElement
        /// also appears in DeploymentCommandTypeSet.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            // CatalogSpecifier is written with its full namespace, which ties it to the Catalog
            // type whatever the other imports contain. HtmlContentType needs its full name because
            // QUASADEX.ContentTypes.Text is not imported.
            return new Type[]
            {
                typeof(IQualifier),
                typeof(StorageLocator),
                typeof(ConceptualStorageLocator),
                typeof(ConceptualBoundStorageLocator),
                typeof(DefaultStorageLocator),
                typeof(DomainStorageLocator),
                typeof(NetworkStorageLocator),
                typeof(SessionCacheStorageLocator),
                typeof(ContingentStorageLocator),
                typeof(VolatileStorageLocator),
                typeof(SuperiorStorageLocator),
                typeof(IdentityInformationStorageLocator),
                typeof(DirectStorageLocator),
                typeof(BinaryIdentifier),
                typeof(StreamLocator),
                typeof(DigestStreamLocator),
                typeof(NamespaceStreamLocator),
                typeof(PackageStreamLocator),
                typeof(StorageStreamLocator),
                typeof(EncryptedStreamLocator),
                typeof(FragmentedStreamLocator),
                typeof(SectionStreamLocator),
                typeof(CombinationStreamLocator),
                typeof(EmbeddedResourceStreamLocator),
                typeof(StreamContentReference),
                typeof(AttachmentContentReference),
                typeof(NamespaceContentReference),
                typeof(NamespaceContainerLocator),
                typeof(Qualifier),
                typeof(PrefixQualifier),
                typeof(QualifierSeparator),
                typeof(KeywordQualifier),
                typeof(DigestQualifier),
                typeof(QualifierSequence),
                typeof(QualifierChoice),
                typeof(QualifierOptional),
                typeof(KeywordCollection),
                typeof(DigestCollection),
                typeof(AttachmentLocator),
                typeof(ICommandWithStorageResult),
                typeof(QUASADEX.Commands.Catalog.CatalogSpecifier),
                typeof(ObjectReference),
                typeof(PackageVersionElement),
                typeof(PackageReference),
                typeof(QUASADEX.ContentTypes.Text.HtmlContentType),
            };
        }
    }

    /// <summary>
    /// A plain ITypeSet over one static array, built once and returned as the same instance by
    /// every GetTypes call, unlike ContentReferenceTypeSet above.
    /// </summary>
    public class ContentSpecifierTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes() => _types;


        /// <summary>
        /// ContentSpecifier is given its full name under QUASADEX.Commands, which ties it to that
        /// type even though several other namespaces are imported here.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(ContentType),
            typeof(QUASADEX.Commands.ContentSpecifier),
            typeof(TextContentSpecifier),
            typeof(XmlContentSpecifier),
            typeof(HtmlContentSpecifier),
            typeof(EncapsulatedContentSpecifier),
            typeof(BinaryContentSpecifier),
            typeof(StringContentSpecifier),
            typeof(ResourceContentSpecifier),
            typeof(UrlContentSpecifier),
            typeof(FileContentSpecifier),
        };

    }
}
