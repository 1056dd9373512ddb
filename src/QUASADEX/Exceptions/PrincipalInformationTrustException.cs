/*
 * TrustException subtype built from a message alone, so InnerException is null.
 */
namespace QUASADEX.Exceptions
{
	public class PrincipalInformationTrustException : TrustException
	{
		public PrincipalInformationTrustException(
			string message)
			: base(message)
		{ }
	}
}
