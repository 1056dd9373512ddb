/*
 * Signature for handlers of communication monitor events: the sender plus the event arguments.
 */
namespace Communication.Monitoring
{
    public delegate void CommunicationMonitorEventHandler(object sender, CommunicationMonitorEventArgs args);
}
