using QUASADEX;
using QUASADEX.Commands;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an item which can be serialized or deserialized to be passed to or received from a publisher
    /// </summary>
    public class AssetDataCollection
    {
        /// <summary>
        /// Specifies the original target of a publish request
        /// </summary>
        public BinaryIdentifier OriginalTarget;

        /// <summary>
        /// Specifies the items in the asset data collection
        /// </summary>
        public AssetDataItem[] Items;
    }

    /// <summary>
    /// A plain key and value pair, with no uniqueness rule enforced on Key inside the Items array.
    /// </summary>
    public class AssetDataItem
    {
        public string Key;
        public object Value;
    }

}
