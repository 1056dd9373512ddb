/*
 * Declares three empty classes with no members; only their types can be referenced.
 */
namespace Communication.Diagnostics
{
	public class OAuthHandshakeHandlerTraceFlag
	{
	}
	public class OAuthTokenHandlerVerboseTraceFlag
	{
	}
	public class OAuthTokenHandlerIOTraceFlag
	{
	}
}
