namespace Communication.Client.WebSocket
{
    /// <summary>
    /// Management data of one pooled client web socket, as the shell prints it.
    /// </summary>
    public class WebSocketClientMD
    {
        /// <summary>
        /// The socket's connection state.
        /// </summary>
        public string Disposition { get; }

        /// <summary>
        /// The location the socket connects to.
        /// </summary>
        public string Location { get; }

        public WebSocketClientMD(string disposition, string location)
        {
            Disposition = disposition;
            Location = location;
        }
    }
}
