namespace Communication.Client.WebSocket
{
	/// <summary>
	/// Outcome of one receive: how many payload bytes were copied, of which message kind, and
	/// whether they end the frame.
	/// </summary>
	public class WebSocketReceiveResult
	{
		public int Count { get; set; }

		public bool EndOfMessage { get; set; }

		public WebSocketMessageType MessageType { get; set; }
	}
}
