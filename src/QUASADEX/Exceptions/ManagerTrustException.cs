/*
 * Derives from TrustException and forwards only its message, with no inner exception.
 */
namespace QUASADEX.Exceptions
{
	public class ManagerTrustException : TrustException
	{
		public ManagerTrustException(
			string message)
			: base(message)
		{ }
	}
}
