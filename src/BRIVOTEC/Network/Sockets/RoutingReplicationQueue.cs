/*
 * Buffers routing rules for replication in strictly increasing timestamp order, with every public
 * operation locking the list. Write appends rules newer than Last, Read removes them from the
 * front, and Commit records the newest timestamp confirmed as sent. IsInTransmission stays true
 * while Last is ahead of Commited, and Reset clears the rules and all three timestamps.
 */
using Common;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Routing;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRIVOTEC.Network.Sockets
{
    internal class RoutingReplicationQueue
    {
        /// ******************************** Properties ********************************
        public int Count => _queue.Count;

        /// <summary>
        /// A queue emptied by Read still counts as in transmission until Commit reaches Last.
        /// </summary>
        public bool IsInTransmission => Commited < Last;

        public bool IsDataPending => 0 < _queue.Count;

        public DateTime Commited { get; private set; }

        public DateTime First { get; private set; }

        public DateTime Last { get; private set; }

        public int TotalCount => _totalcount;

        private int _totalcount;
        /// ******************************** Fields ********************************
        private readonly List<RoutingRule> _queue;

        /// ******************************** Constructed ********************************
        public RoutingReplicationQueue()
        {
            _queue = new List<RoutingRule>();
        }

        /// ******************************** Common ********************************
        public override string ToString() => GetType().Name;

        private void Trace(string message) => Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();

        [Conditional("VERBOSE")]
        private void TraceLeave(string method) => Trace($"@{method.PadRight(16)}: {Count.ToString().PadLeft(5)}: {First.ToString("O")}, {Last.ToString("O")}");

        public bool Write(RoutingData routingdata)
        {
            bool result = false;

            lock (_queue)
            {
                var routingRules = routingdata.Rules;

                if (!(routingRules is null))
                {
                    result = Write(routingRules);
                }
            }

            return result;
        }

        public bool Write(IEnumerable<RoutingRule> rules)
        {
            bool result;

            lock (_queue)
            {
                // The result reports whether the queue was empty before this batch, even if every
                // rule in it is then rejected.
                result = (_queue.Count == 0);

                bool first = result;

                foreach (var r in rules)
                {
                    // Rules must be strictly newer than Last; others are logged and dropped.
                    // Example: with Last at 4, timestamps 5, 3, 7 keep 5 and 7.
                    if (Last < r.Timestamp)
                    {
                        // First is set only when the queue was empty on entry, so it marks the
                        // oldest queued rule.
                        if (first)
                        {
                            First = r.Timestamp;
                            first = false;
                        }

                        _queue.Add(r);
                        _totalcount++;
                        Last = r.Timestamp;
                    }
                    else
                    {
                        Log.CreateWarning().WithHeader("W4031-01: routing replication sequence invalid, ignored.").Submit();
                    }
                }
            }

            return result;
        }

        public IEnumerable<RoutingRule> Read(int maxcount = Int32.MaxValue)
        {
            var list = new List<RoutingRule>();

            lock (_queue)
            {
                // maxcount is decremented on each check, so at most maxcount rules are taken; zero
                // or less returns an empty list.
                while (0 < maxcount-- && 0 < _queue.Count)
                {
                    list.Add(_queue[0]);
                    _queue.RemoveAt(0);
                }

                UpdateTimes();
            }

            return list;
        }

        public void Commit(DateTime commited)
        {
            lock (_queue)
            {
                // Commited never moves backwards; an older commit is ignored.
                DebugVerifier.Assert(commited <= First);

                Commited = (Commited < commited) ? commited : Commited;
            }
        }

        public void Reset()
        {
            lock (_queue)
            {
                _queue.Clear();

                Last = First = Commited = default;
            }
        }

        private void UpdateTimes()
        {
            if (0 < _queue.Count)
            {
                First = _queue[0].Timestamp;
            }
            else
            {
                // With nothing queued, First moves to Last so a Commit up to the newest rule still
                // passes the assert.
                First = Last;
            }
        }
    }
}
