using Serialization.MIME;
using Serialization.MIME.Transforms;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// A Parser that reads content and transform it on the fly.
	/// </summary>
	internal abstract class ContentReader : BoundaryParser	// No point to implment IMimeParser - Transform required.
	{
		public readonly IMimeTransferEncodingTransform Transform;

		protected ContentReader(IMimeTransferEncodingTransform transform)
		{
			// A null transform means bytes are copied unchanged.
			Transform = transform ?? new IdentityTransform();
		}
	}
}
