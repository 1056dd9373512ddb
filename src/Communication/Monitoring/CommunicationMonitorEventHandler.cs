namespace Communication.Monitoring
{
    /// <summary>
    /// Implements the delegate for communication monitor events
    /// </summary>
    public delegate void CommunicationMonitorEventHandler(object sender, CommunicationMonitorEventArgs args);
}
