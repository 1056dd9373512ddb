/*
 * TrustException subtype that passes only a message, so InnerException stays null.
 */
namespace QUASADEX.Exceptions
{
	public class TrustArgumentException : TrustException
	{
		public TrustArgumentException(
			string message)
			: base(message)
		{ }
	}
}
