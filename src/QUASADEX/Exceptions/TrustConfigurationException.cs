/*
 * Derives from TrustException and forwards only a message, leaving InnerException null.
 */
namespace QUASADEX.Exceptions
{
    public class TrustConfigurationException : TrustException
    {
        public TrustConfigurationException(string message): base(message)
		{ }
    }
}
