/*
 * Supplies the asset command and asset data types as a fixed ITypeSet list, built once in a static
 * array that all instances share.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the asset command type set.</summary>
    public class AssetCommandTypeSet : Common.ITypeSet
    {
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Commands.Asset.AssetDataCollection),
            typeof(QUASADEX.Commands.Asset.AssetDataItem),
            typeof(QUASADEX.Commands.Asset.AssetListCommand),
            typeof(QUASADEX.Commands.Asset.AssetSaveCommand),
            typeof(QUASADEX.Commands.Asset.AssetPublishCommand),
            typeof(QUASADEX.Commands.Asset.AssetRevokeCommand),
            typeof(QUASADEX.Commands.Asset.AssetQueryCommand)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Yields the entries one at a time in array order, so the caller gets a lazy iterator
            // rather than the array instance.
            foreach (System.Type type in _types)
            {
                yield return type;
            }
        }
    }
}
