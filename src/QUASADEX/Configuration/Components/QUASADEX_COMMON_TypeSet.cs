/*
 * Records the component's general types in a private array. They run from the stereotype, content
 * type, object state and session identifier types through comparers, parsers, requisites and the
 * SQL query helpers to the operation types.
 */
namespace QUASADEX.Configuration.Components
{

    /// <summary>Lists the general types of the component.</summary>
    internal class QUASADEX_COMMON_TypeSet
    {
        /// <summary>
        /// Unlike the other two component lists, this field is not static, so each instance builds
        /// its own array. Unqualified names such as StereoType, ContentType and
        /// MinimalControllerTypeSet resolve by searching QUASADEX.Configuration.Components and then
        /// each enclosing namespace outward. The two Factory entries are written with their full
        /// CommandTypeSets.Factory path.
        /// </summary>
        private readonly System.Type[] _types = new System.Type[]
        {
            typeof(StereoType),
            typeof(ContentType),
            typeof(ObjectState),
            typeof(SessionIdentifier),
            typeof(IExecutionTarget),
            typeof(IExecutionContext),
            typeof(ConfigurationProviderFactory),
            typeof(MinimalControllerTypeSet),
            typeof(QUASADEX.Comparers.CatalogComparer),
            typeof(QUASADEX.Comparers.DescriptorComparer),
            typeof(QUASADEX.Comparers.KeyStoreQualifierComparer),
            typeof(QUASADEX.Comparers.SpecifierComparer),
            typeof(QUASADEX.Comparers.SessionIdentifierComparer),
            typeof(QUASADEX.Comparers.IntentComparer),
            typeof(ResultWriterSettings),
            typeof(QUASADEX.Language.ObjectMethodReference),
            typeof(QUASADEX.Language.ObjectPropertyReference),
            typeof(QUASADEX.Comparers.ChangeSetFilterFactory),
            typeof(QUASADEX.Language.Support.KeywordParser),
            typeof(QUASADEX.Language.CommandTypeSetParser),
            typeof(QUASADEX.Configuration.CommandTypeSets.Factory.IVoucherDispenserCommandTypeSet),
            typeof(QUASADEX.Configuration.CommandTypeSets.Factory.IAccountingCommandTypeSet),
            typeof(QUASADEX.Requisites.RequisiteCollection),
            typeof(QUASADEX.Database.SqlQueryBuilder),
            typeof(QUASADEX.Database.SqlQueryApplicator),
            typeof(QUASADEX.Operations.StandardOperation),
            typeof(QUASADEX.Operations.DispatchableOperation),
            typeof(QUASADEX.Workspace.ActionCommandFactory2),
            typeof(QUASADEX.Operations.UriMapperOperation)
        };
    }
}
