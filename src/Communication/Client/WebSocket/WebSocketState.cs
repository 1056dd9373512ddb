namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Connection state of a client web socket.
    /// </summary>
    public enum WebSocketState
    {
        None,
        Connecting,
        Open,
        Closed,
    }
}
