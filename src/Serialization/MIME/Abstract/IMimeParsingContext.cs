namespace Serialization.MIME.Abstract
{
	/// <summary>
	/// Holds the nesting of multipart boundaries while a message is parsed.
	/// </summary>
	internal interface IMimeParsingContext
	{
		/// <summary>
		/// Tells whether a boundary line found in the content belongs to the open parts; first is
		/// true for the first boundary of a part.
		/// </summary>
		bool CheckBoundary(string boundary, bool first);
	}
}
