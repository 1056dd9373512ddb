namespace Communication.Client.WebSocket.Abstract
{
	/// <summary>
	/// What a waiter learns of the next received frame: its op-code and payload length.
	/// </summary>
	public class WebSocketFrameInfo
	{
		public bool IsFrameAvailable;

		public WebSocketCode Code;

		public long PayloadLength;
	}
}
