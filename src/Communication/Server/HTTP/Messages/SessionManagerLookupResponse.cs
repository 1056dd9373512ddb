/*
 * The lookup outcome: a success flag, the content type and the content bytes.
 */
namespace Communication.Server.HTTP.Messages
{
	public class SessionManagerLookupResponse
	{
	public bool Success;
	public string ContentType;
	public byte[] Content;
	}
}
