namespace QUASADEX.Extensions
{
	using Common;
	using System.Linq;
	using System.Net;

	/// <summary>
	/// Provides extensions to <see cref="CookieContainer"/>.
	/// </summary>
	public static class CookieContainerExtensions
	{
		/// <summary>
		/// Converts the cookie container to a debug string.
		/// </summary>
		/// <param name="container">The cookie container.</param>
		/// <param name="uri">The URI the cookie is associated with.</param>
		/// <returns>The debug cookie dump.</returns>
		public static string ToDebugString(this CookieContainer container, string uri)
		{
			// The uri must be absolute, since System.Uri throws otherwise. Names are padded to 40
			// characters so the values line up.
			return container.GetCookies(new System.Uri(uri)).OfType<Cookie>().Select(c => "- " + c.Name.PadRight(40) + ": " + c.Value).ToSeparatorList("\n");
		}
	}
}
