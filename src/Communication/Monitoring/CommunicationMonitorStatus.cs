/*
 * Snapshot of one monitored target, filled by the monitor while it holds that target's entry lock.
 */
using System;

namespace Communication.Monitoring
{
    public class CommunicationMonitorStatus
    {
        public string Protocol;
        public string Location;
        public string Actor;
        public bool IsFailed;
        public DateTime CreationTime;
        public DateTime LastModified;
        public Exception Error;
    }
}
