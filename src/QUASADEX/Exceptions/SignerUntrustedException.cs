/*
 * TrustException subtype built from a message only, so InnerException is null.
 */
namespace QUASADEX.Exceptions
{
	public class SignerUntrustedException : TrustException
	{
		public SignerUntrustedException(
			string message)
			: base(message)
		{ }
	}
}
