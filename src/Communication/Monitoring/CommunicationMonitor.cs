/*
 * Tracks whether each communication target is failing, keyed by protocol, remote endpoint and
 * actor. A static Report call finds or creates the target's Entry through the singleton, then
 * updates its failed flag and its collected errors. Report returns true only when the flag flips.
 * GetStatus and Status copy entries into CommunicationMonitorStatus snapshots. The dictionary lock
 * covers only lookup and insertion, and each Entry has its own lock for updates and reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Common;
using Common.Stateful;

namespace Communication.Monitoring
{
    public class CommunicationMonitor : StatefulObject
    {
        private readonly Dictionary<string, Entry> _entries;

        private CommunicationMonitor()
        {
            _entries = new Dictionary<string, Entry>();
        }

        public static CommunicationMonitor Instance { get; } = new CommunicationMonitor();

        public static CommunicationMonitorEventHandler EventReported;

        public static IEnumerable<CommunicationMonitorStatus> Status => Instance.GetAllStatus();

        private static bool ShowVerbose => false;

        /// <summary>
        /// Looking up with a Success code means a new entry made by this call starts out not
        /// failed. A status query therefore also creates and keeps an entry for a target that was
        /// never reported.
        /// </summary>
        public static CommunicationMonitorStatus GetStatus(string protocol, string endpoint, string actor)
        {
            var args = new CommunicationMonitorEventArgs(CommunicationMonitorEventCode.Success, protocol, endpoint, actor);
            var entry = Instance.GetEntry(args);
            var result = ConvertStatus(entry);
            return result;
        }

        /// <summary>
        /// Because new entries start unfailed, the first ConnectionFailed for a new target returns
        /// true. A second ConnectionFailed returns false but still adds its error, and a later
        /// Success returns true and clears the errors.
        /// </summary>
        public static bool Report(CommunicationMonitorEventCode eventcode, string protocol, string endpoint, string actor = null, Exception error = null)
        {
            var args = new CommunicationMonitorEventArgs(eventcode, protocol, endpoint, actor);
            var entry = Instance.GetEntry(args);
            bool result;
            // The same per-entry lock is taken by ConvertStatus, so a snapshot never sees the flag
            // and the error list half-updated.
            lock (entry)
            {
                result = entry.Report(args.Code, error);
            }

            if (ShowVerbose)
            {
                Log.Create(eventcode == CommunicationMonitorEventCode.Success ? LogSeverity.Success : LogSeverity.Warning)
                    .WithHeader("{0}: communication report ({1}, {2}, {3}) {4}", "R5169-15", protocol, endpoint, actor, eventcode)
                    .Submit();
            }

            return result;
        }

        /// <summary>
        /// Passes on only the remote endpoint's text, with fixed protocol and actor strings; a null
        /// remote becomes "(unspecified)".
        /// </summary>
        public static void Report(CommunicationMonitorEventCode code, EndPoint local, EndPoint remote, params object[] parameters)
        {
            Report(code, "R5154-02", remote?.ToString() ?? "(unspecified)", actor: "R5154-02");
        }

        private Entry GetEntry(CommunicationMonitorEventArgs args)
        {
            // OfType<string> drops null parts before joining, so ("tcp", "host:1", null) gives the
            // key "tcp|host:1".
            var key = new[] { args.Protocol, args.Remote, args.Actor }.OfType<string>().ToSeparatorList("|");

            // Locking around the check and the Add makes concurrent first reports for one key
            // share a single Entry.
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var entry))
                {
                    entry = new Entry(args);
                    _entries.Add(key, entry);
                }

                return entry;
            }
        }

        private IEnumerable<CommunicationMonitorStatus> GetAllStatus()
        {
            lock (_entries)
            {
                // ToList runs the Select before the lock is released. Each ConvertStatus takes an
                // entry lock while the dictionary lock is held, whereas Report takes an entry lock
                // only after GetEntry has released it.
                return _entries.Values.Select(ConvertStatus).ToList();
            }
        }

        private static CommunicationMonitorStatus ConvertStatus(Entry entry)
        {
            lock (entry)
            {
                // CreationTime and LastModified are not set here and keep their default values.
                CommunicationMonitorStatus result = new CommunicationMonitorStatus
                {
                    Protocol = entry.Protocol,
                    Location = entry.Location,
                    IsFailed = entry.IsFailed,
                    Error = entry.Errors.CombineToOne(),
                    Actor = entry.Actor,
                };

                return result;
            }
        }

        // -------------------------------------------------------------
        // The entry collection
        // -------------------------------------------------------------

        private class Entry
        {
            /// <summary>
            /// IsFailed starts false whatever code the first event carries; LastCode does take that
            /// code.
            /// </summary>
            public Entry(CommunicationMonitorEventArgs e)
            {
                FirstEvent = e;
                LastCode = e.Code;
                Errors = new List<Exception>();
            }

            public string Protocol => FirstEvent.Protocol;

            public string Location => FirstEvent.Remote;

            public string Actor => FirstEvent.Actor;

            private CommunicationMonitorEventArgs FirstEvent { get; }

            public bool IsFailed { get; private set; }

            private CommunicationMonitorEventCode LastCode { get; set; }

            public List<Exception> Errors { get; }

            public bool Report(CommunicationMonitorEventCode code, Exception error)
            {
                bool reported;

                bool isFailed = code != CommunicationMonitorEventCode.Success;

                // The assignment inside the condition records whether the failed state changed.
                // LastCode is updated only on a change, so a 550 arriving after a 530 failure
                // leaves LastCode at 530.
                if (reported = (IsFailed != isFailed))
                {
                    IsFailed = isFailed;
                    LastCode = code;
                }

                // Success clears the errors; while failed, every non-null error is appended with
                // no cap.
                if (!IsFailed)
                {
                    Errors.Clear();
                }
                else if (error != null)
                {
                    Errors.Add(error);
                }

                return reported;
            }
        }
    }
}
