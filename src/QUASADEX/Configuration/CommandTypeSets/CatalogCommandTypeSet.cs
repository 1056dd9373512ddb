/*
 * Supplies the catalog vocabulary as one flat ITypeSet. It covers publication and signature types,
 * search result formats, search methods and scopes, the catalog commands, result items and
 * collections, and the manifest cache types. The list is a static array built once and yielded
 * lazily by GetTypes. It is not among the sets that BasicCommandTypeSet.GetTypeSets yields, so it
 * stands as a separate set.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the catalog command type set.</summary>
    public class CatalogCommandTypeSet : Common.ITypeSet
    {
        /// <summary>
        /// Declaration order is output order. PublicationDescriptor, SignatureStatus, NoSignature,
        /// ValidSignature and CatalogSpecifier also appear in the command array of
        /// BasicCommandTypeSet, so a consumer that merges both sets receives them twice unless it
        /// filters repeats. ContentType has no namespace prefix and resolves from this namespace or
        /// an enclosing one.
        /// </summary>
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Commands.Publication.PublicationDescriptor),
            typeof(QUASADEX.Commands.Catalog.Results.CatalogSignatureResult),
            typeof(QUASADEX.StereoTypes.SignatureStatus),
            typeof(QUASADEX.StereoTypes.NoSignature),
            typeof(QUASADEX.StereoTypes.ValidSignature),
            typeof(ContentType),
            typeof(QUASADEX.Commands.Catalog.CatalogSpecifier),
            typeof(QUASADEX.Commands.Security.SignatureInformation),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchResultFormat),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchDefaultResultFormat),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchHtmlFormat),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchSessionUriFormat),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchPublicationFormat),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchMethod),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchProviderMethod),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchKeywordMethod),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchScope),
            typeof(QUASADEX.Commands.Catalog.WorkspaceSearchScope),
            typeof(QUASADEX.Commands.Catalog.DomainSearchScope),
            typeof(QUASADEX.Commands.Catalog.GlobalSearchScope),
            typeof(QUASADEX.Commands.Catalog.CatalogCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogPublishCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogSearchCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogGetStreamCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogImportCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogDetachCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogTranslateKeywordsCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogQualifierParseCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogAttachOpenCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogAttachWriteCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogAttachSignatureCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogNotifyWaitCommand),
            typeof(QUASADEX.Commands.Catalog.CatalogResultItemHeader),
            typeof(QUASADEX.Commands.Catalog.Results.CatalogResultItem),
            typeof(QUASADEX.Commands.Catalog.Results.CatalogHtmlResultItem),
            typeof(QUASADEX.Commands.Catalog.Results.CatalogUriResultItem),
            typeof(QUASADEX.Commands.Catalog.CatalogResultContainer),
            typeof(QUASADEX.Commands.Catalog.CatalogResultCollection),
            typeof(QUASADEX.Commands.Catalog.CatalogHtmlResultCollection),
            typeof(QUASADEX.Commands.Catalog.CatalogUriResultCollection),
            typeof(QUASADEX.Commands.Catalog.CatalogAttachResult),
            typeof(QUASADEX.Commands.Catalog.CatalogAttachResultItem),
            typeof(QUASADEX.Commands.Catalog.CatalogDomainInfo),
            typeof(QUASADEX.Commands.Catalog.Cache.ManifestCacheBinding),
            typeof(QUASADEX.Commands.Catalog.Cache.ManifestCacheWriteParameters),
            typeof(QUASADEX.Commands.Catalog.ManifestCacheInjectCommand),
            typeof(QUASADEX.Commands.Catalog.ManifestCacheStatusCommand)
        };

        /// <summary>
        /// Implements ITypeSet by walking the static array, with no filtering or sorting. To add a
        /// type, add it to the array at the position where callers should see it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Each enumeration starts again from the first entry. No code here modifies the array,
            // so repeated enumerations see the same sequence.
            foreach (System.Type type in _types)
            {
                // Yielding each entry, rather than returning the array, means callers receive an
                // iterator that cannot be cast back to System.Type[] to write into the shared
                // static list.
                yield return type;
            }
        }
    }
}
