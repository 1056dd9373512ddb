/*
 * A session identifier and item key naming one persisted item to fetch.
 */
namespace Communication.Server.HTTP.Messages
{
	public class SessionManagerLookupRequest
	{
	public byte[] SessionIdentifier;
	public string ItemKey;
	}
}
