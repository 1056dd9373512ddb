/*
 * Message-only TrustException subtype that carries no inner cause.
 */
namespace QUASADEX.Exceptions
{
	public class RemotePrincipalAccessDeniedException : TrustException
	{
		public RemotePrincipalAccessDeniedException(
			string message)
			: base(message)
		{ }
	}
}
