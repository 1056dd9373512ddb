/*
 * TrustException subtype built from a message alone, with no inner cause.
 */
namespace QUASADEX.Exceptions
{
	public class TrustIntentLogicException : TrustException
	{
		public TrustIntentLogicException(
			string message)
			: base(message)
		{ }
	}
}
