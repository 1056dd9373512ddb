namespace QUASADEX.Extensions
{
	using QUASADEX.Commands;
	using QUASADEX.Commands.Content.Specifiers;

	/// <summary>
	/// Provides extensions for content specifiers.
	/// </summary>
	public static class ContentSpecifierExtensions
	{
		/// <summary>
		/// Indicates that the specified specifier is empty.
		/// </summary>
		/// <param name="specifier">The specifier to inspect.</param>
		/// <returns>Indicates that the specified specifier is empty.</returns>
		public static bool IsEmpty(this ContentSpecifier specifier)
		{
			// A null specifier counts as empty.
			if (specifier == null)
			{
				return true;
			}
			else if (specifier is TextContentSpecifier text)
			{
				// Text made only of whitespace also counts as empty.
				return string.IsNullOrWhiteSpace(text.Text);
			}
			else if (specifier is BinaryContentSpecifier bin)
			{
				return bin.Data == null || bin.Data.Length == 0;
			}
			else
			{
				// Other specifier types are never treated as empty.
				return false;
			}
		}
	}
}
