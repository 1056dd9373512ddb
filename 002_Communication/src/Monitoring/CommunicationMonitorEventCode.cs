namespace Communication.Monitoring
{
    /// <summary>
    /// Event codes for the communication with the client device 
    /// </summary>
    public enum CommunicationMonitorEventCode
    {
        /// <summary>
        /// Succeeded
        /// </summary>
        Success = 0,
        /// <summary>
        /// Failed to connect to target device 
        /// </summary>
        ConnectionFailed = 530,
        /// <summary>
        /// Wrong username/password combination
        /// </summary>
        AuthenticationFailed = 550,
    }
}
