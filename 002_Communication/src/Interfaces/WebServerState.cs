namespace Communication.Interfaces
{
    public enum WebServerState
    {
        /// <summary>
        /// First member, so a default WebServerState value reads as Unavailable.
        /// </summary>
        Unavailable,
        Active
    };
}
