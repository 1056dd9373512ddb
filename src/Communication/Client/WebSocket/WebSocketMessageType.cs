namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Kind of a received or sent message; the values are those of the frame op-codes.
    /// </summary>
    public enum WebSocketMessageType
    {
        Text = WebSocketCode.Text,
        Binary = WebSocketCode.Binary,
        Close = WebSocketCode.Close,
    }
}
