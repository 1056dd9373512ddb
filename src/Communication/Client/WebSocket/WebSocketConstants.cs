namespace Communication.Client.WebSocket
{
    internal class WebSocketConstants
    {
        /// <summary>
        /// Standard universal ID specified by web-soket RFC6455
        /// </summary>
        public const string StaticUUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
    }
}
