/*
 * Carries one communication report: its code, protocol, endpoint, actor and any extra parameters.
 */
namespace Communication.Monitoring
{
    public class CommunicationMonitorEventArgs
    {
        public string Actor { get; }

        public CommunicationMonitorEventCode Code { get; }

        public string Protocol { get; }

        public string Local { get; }

        public string Remote { get; }

        public object[] Parameters { get; }

        public CommunicationMonitorEventArgs(CommunicationMonitorEventCode code, string protocol, string endpoint, string actor, params object[] parameters)
        {
            Code = code;
            Parameters = parameters;

            Protocol = protocol;
            // The monitor uses the endpoint argument as part of the entry key and reports it as
            // the status Location.
            Remote = endpoint;
            Actor = actor;
        }
    }
}
