namespace Communication.Interfaces
{
    public enum WebServerState
    {
        /// <summary>
        /// First member, so a default WebServerState value reads as Unavailable.
        /// </summary>
        Unavailable,
        Active,
        /// <summary>
        /// The server was taken out of the manager and takes no routed requests.
        /// </summary>
        Neutral
    };
}
