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

        /// <summary>
        /// Status and reason of a close; ClientWebSocket answers a close frame with MessageType
        /// Close and does not read its payload, so it leaves both empty.
        /// </summary>
        public System.Net.WebSockets.WebSocketCloseStatus? CloseStatus { get; set; }

        public string CloseStatusDescription { get; set; }
    }
}
