/*
 * TrustException subtype that passes only a message, which leaves InnerException null.
 */
namespace QUASADEX.Exceptions
{
	public class DeviceCertificateNotTrustedException : TrustException
	{
		public DeviceCertificateNotTrustedException(
			string message)
			: base(message)
		{ }
	}
}
