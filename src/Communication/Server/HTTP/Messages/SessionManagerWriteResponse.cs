namespace Communication.Server.HTTP.Messages
{
	public class SessionManagerWriteResponse
	{
	public bool Success;
	}
}
