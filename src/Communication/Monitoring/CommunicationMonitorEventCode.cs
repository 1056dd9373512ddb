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
        /// <summary>
        /// A connect retry failed; counts as a connection failure
        /// </summary>
        ConnectRetryFailed = ConnectionFailed,
        /// <summary>
        /// A connect retry succeeded again; counts as success
        /// </summary>
        ConnectRetryRecovered = Success,
        /// <summary>
        /// A repository became unreachable; counts as a connection failure
        /// </summary>
        RepositoryDisconnected = ConnectionFailed,
        /// <summary>
        /// A repository is reachable again; counts as success
        /// </summary>
        RepositoryRecovered = Success,
    }
}
