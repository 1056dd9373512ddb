using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Asset.Results
{
	/// <summary>
	/// Represents an implementation of an <see cref="ICollectionResult"/>, containing a collection of <see
	/// cref="AssetResultItem"/> values.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.AssetResultCollection)]
	public class AssetResultCollection : RecordSource<AssetResultItem>
    {
        /// <summary>
        /// Gets/sets the items in the asset result collection
        /// </summary>
        [SerializationSyntax(1)]
        public AssetResultItem [ ] Items;

        /// <summary>
        /// Returns the records in the asset result collection
        /// </summary>
        /// <returns></returns>
        [GeneratorIgnore]
        public override IEnumerable<object> GetRecords()
		{
			// Returns the array itself without copying it, so a null Items gives callers a null
			// sequence.
			return Items;
		}
	}

}
