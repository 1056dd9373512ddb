namespace QUASADEX.Extensions
{
	using QUASADEX.Commands;
	using QUASADEX.Interfaces;

	/// <summary>
	/// Provides extensions to <see cref="IAssetIdentifier"/>.
	/// </summary>
	public static class IAssetIdentifierExtensions
	{
		/// <summary>
		/// Deterives an asset identifier that only differs in its aspects, specifically in its namespace identifier.
		/// This methods normalizes the identifier singleton intance shared.
		/// </summary>
		/// <param name="id">The asset identifier.</param>
		/// <returns>The normalized or bare asset identifier.</returns>
		public static IAssetIdentifier DeriveBareIdentifier(this IAssetIdentifier id)
		{
			// Only the key and kind are carried over, so every other aspect, including the
			// namespace identifier, is dropped.
			return new AssetIdentifier(id.Key).WithKind(id.Kind);
		}
	}
}
