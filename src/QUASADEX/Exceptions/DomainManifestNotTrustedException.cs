/*
 * Message-only TrustException subtype; InnerException stays null.
 */
namespace QUASADEX.Exceptions
{
	public class DomainManifestNotTrustedException : TrustException
	{
		public DomainManifestNotTrustedException(
			string message)
			: base(message)
		{ }
	}
}
