/*
 * Sits two levels under TrustException, via SignerUntrustedException, so catches at either level
 * match it.
 */
namespace QUASADEX.Exceptions
{
	public class TrustListSignerUntrustedException : SignerUntrustedException
	{
		public TrustListSignerUntrustedException(string message)
			: base(message)
		{ }
	}
}
