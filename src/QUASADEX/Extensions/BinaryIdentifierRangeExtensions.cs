namespace QUASADEX.Extensions
{
	using Common;
	using QUASADEX.Commands;

	/// <summary>
	/// Provides extensions for range checks.
	/// </summary>
	public static class BinaryIdentifierRangeExtensions
	{
		/// <summary>
		/// Indicates that the specified identifier stays within the specified range.
		/// </summary>
		/// <param name="range">The range check to apply on.</param>
		/// <param name="id">The identifier to check.</param>
		/// <returns>Indicates that the specified identifier stays within the specified range.</returns>
		public static bool Match(this BinaryIdentifierRange range, byte[] id)
		{
			// Both bounds are inclusive: the id matches when Start <= id <= End under the signed
			// byte-array comparison.
			bool result = 0 >= ByteArrayComparer.CompareS(range.Start, id) && !(0 < ByteArrayComparer.CompareS(id, range.End));

			return result;
		}
	}
}
