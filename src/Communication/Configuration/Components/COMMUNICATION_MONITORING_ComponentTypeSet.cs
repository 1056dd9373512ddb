/*
 * Holds a static array of component types for this set; the only type listed is the communication
 * monitor class.
 */
using System;
using Communication.Monitoring;

namespace Communication.Configuration.Components
{
    internal class COMMUNICATION_MONITORING_ComponentTypeSet
    {
        private static readonly Type[] _types =
        {
            typeof(Communication.Monitoring.CommunicationMonitor)
        };
    }
}
