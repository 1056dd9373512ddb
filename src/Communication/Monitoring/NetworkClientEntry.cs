/*
 * Tracks one client's reported successes and failures in M and blocks the client for M.Timeout
 * seconds once M's success rate drops below 0.5. A block ends when a later report brings the rate
 * back up, or lazily when IsBlocked is read after BlockedUntil has passed; both paths go through
 * Unblock, which resets M. Each state change is logged and then raised as a named performance
 * event outside the lock.
 */
using System;
using Common;
using Common.Statistics;
using Communication.Interfaces;

namespace Communication.Monitoring
{
    internal class NetworkClientEntry : INetworkClientMonitor
    {
        private bool _isblocked;
        private readonly object _syncroot = new object();

        public string ClientIP { get; }
        public DateTime CreatedTime { get; }

        public bool IsBlocked => GetIsBlocked();

        public DateTime BlockedUntil { get; private set; }

        public SigmoidTimer M { get; }

        public NetworkClientEntry(string clientip)
        {
            ClientIP = clientip;
            CreatedTime = DateTime.UtcNow;
            M = new SigmoidTimer() { MinimumDelay = 1, MaximumDelay = 60 };
        }

        public void ReportEvent(bool success, string eventkey)
        {
            bool newblocked;
            bool? statechanged = null;
            lock (_syncroot) {
                M.Report(success);
                newblocked = M.SuccessRate < 0.5;
                // Reading IsBlocked first expires an elapsed block, so a timed-out client already
                // counts as unblocked in this comparison.
                if (newblocked != IsBlocked) {
                    if (newblocked) {
                        var until = M.Timeout;
                        _isblocked = true;
                        BlockedUntil = DateTime.UtcNow.AddSeconds(until);
                        // _isblocked was just set to true, so this always logs as a warning.
                        Log.Create(_isblocked ? LogSeverity.Warning : LogSeverity.Trace)
                           .WithHeader($"R5021-03: BLL client {ClientIP} blocked until {BlockedUntil:O}.")
                           .Submit();
                    } else {
                        Unblock("success");
                    }

                    // The new state is kept so the notification is raised only after the lock is
                    // released.
                    statechanged = _isblocked;
                }
            }

            if (statechanged.HasValue) {
                 NotifyIsBlockedChanged(statechanged.Value);
            }
        }

        private bool GetIsBlocked()
        {
            bool result;
            var now = DateTime.UtcNow;
            bool? statechanged = null;
            lock (_syncroot) {
                // Expiry is applied lazily here, at the moment the state is read.
                if (_isblocked && BlockedUntil < now) {
                    Unblock("timeout");
                    statechanged = false;
                }

                result = _isblocked;
            }

            if (statechanged.HasValue) {
                NotifyIsBlockedChanged(statechanged.Value);
            }

            return result;
        }

        private void Unblock(string reason)
        {
            _isblocked = false;
            BlockedUntil = default(DateTime);
            // Resetting M drops the reports that led to the block, so the client starts fresh.
            M.Reset();
            Log.Create(LogSeverity.Trace)
               .WithHeader($"R5021-10: BLL client {ClientIP} unblocked ({reason})")
               .Submit();
        }

        private void NotifyIsBlockedChanged(bool isblocked)
        {
            // For example, a block yields the name Communication.Monitoring.Blocked.
            var name = GetType().Namespace + "." + (isblocked ? "Blocked" : "Unblocked");
            using (new PerformanceEvent(name)) { }
        }
    }
}
