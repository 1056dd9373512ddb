using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Asset.Results
{
    /// <summary>
    /// Represents an implementation of a <see cref="IResult"/>, containing all asset result information.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.AssetResultItem)]
	public class AssetResultItem
    {
        /// <summary>
        /// Gets/sets the ID of the asset result item
        /// </summary>
		[SerializationSyntax(1)]
		public IAssetIdentifier ID;

        /// <summary>
        /// Gets/sets the kind of the asset result item
        /// </summary>
		[SerializationSyntax(2)]
		public StereoType Kind;

        /// <summary>
        /// Gets/sets the state of the asset result item
        /// </summary>
		[SerializationSyntax(3)]
		public ObjectState State;

        /// <summary>
        /// Gets/sets the sequence of the assest result item
        /// </summary>
        [HtmlHiddenCell]
        [SerializationSyntax(4)]
        public int Sequence;

        /// <summary>
        /// Gets/sets the vaue of the result item
        /// </summary>
		[SerializationSyntax(5)]
		public object Value;

        /// <summary>
        /// Gets/sets the value of the data type
        /// </summary>
		[SerializationSyntax(6)]
		public object DataType;
	}
}
