namespace Serialization.MIME
{
	/// <summary>
	/// A header field of a MIME entity.
	/// </summary>
	public interface IMimeHeader
	{
		string Name { get; }
		string Value { get; }
	}
}
