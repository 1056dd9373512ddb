namespace QUASADEX.Catalog.Implementation.ManifestCache
{
	/// <summary>
	/// Marks a manifest cache state in which entries may be written.
	/// </summary>
	public interface ICanWrite
	{
	}
}
