using System;
using Communication.Interfaces;

namespace Communication.Server.HTTP.Messages
{
	public class SessionManagerWriteRequest
	{
	public byte[] SessionIdentifier;
	public string ItemKey;
	public DateTime Timestamp;
	public string ContentType;
	public byte[] Content;
	public SessionAuthenticationData SAD;
	}
}
