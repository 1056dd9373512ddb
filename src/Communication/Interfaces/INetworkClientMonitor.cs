/*
 * Contract for per-client monitors: report successes or failures, then read the resulting block
 * state.
 */
using System;

namespace Communication.Interfaces
{
    public interface INetworkClientMonitor
    {
        string ClientIP { get; }

        bool IsBlocked { get; }

        DateTime BlockedUntil { get; }

        void ReportEvent(bool success, string eventkey = null);
    }
}
