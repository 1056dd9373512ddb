namespace QUASADEX.Extensions
{
	using static QUASADEX.Converter.CommonConverters;

	/// <summary>
	/// Provides extensions to <see cref="ContentType"/>.
	/// </summary>
	public static class ContentTypeExtensions
	{
		/// <summary>
		/// Gets the MIME content type.
		/// </summary>
		/// <param name="ctype">The QUASADEX content type.</param>
		/// <returns>The MIME content type.</returns>
		public static string GetMimeType(this ContentType ctype)
		{
			// An explicit MIME value on an unspecified content type wins. A null content type is
			// converted as if it were an unspecified one.
			return ctype is ContentTypes.UnspecifiedContentType unctype && unctype.MIME != null ? unctype.MIME : ContentTypeBasicConverter.ConvertToMime(ctype ?? new ContentTypes.UnspecifiedContentType());
		}

		/// <summary>
		/// Gets the file extension.
		/// </summary>
		/// <param name="ctype">The QUASADEX content type.</param>
		/// <returns>The file extension.</returns>
		public static string GetFileExtension(this ContentType ctype)
		{
			return ContentTypeBasicConverter.ConvertToFileExtension(ctype);
		}
	}
}
