/*
 * Codes for communication reports; the monitor treats any code other than Success as a failure.
 */
namespace Communication.Monitoring
{
    public enum CommunicationMonitorEventCode
    {
        Success = 0,
        ConnectionFailed = 530,
        AuthenticationFailed = 550
    }
}
