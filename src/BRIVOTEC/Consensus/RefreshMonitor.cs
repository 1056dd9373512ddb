/*
 * Tracks one entry per consensus key and decides which keys to refresh next. Capture and setup
 * notifications keep each entry's newest master timestamp and its score. Whenever the score
 * changes, the entry is re-filed in an affinity map sorted by score, so the lowest score is handed
 * out first. GetNextConsensusKeysToRefresh asks the RateComputer for permission once per key and
 * moves each chosen entry into the pending set. A later capture or discard of a pending entry
 * reports completion back to the same RateComputer. Entries created by Detected or Lost enter the
 * affinity map only once LoadingCompleted or a newer capture gives them a score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Statistics;
using Common;
using Common.Collections;
using Common.Statistics;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus
{
    internal class RefreshMonitor : Common.Stateful.StatefulObject, IRefreshMonitor
    {
        /// <summary>
        /// Holds one entry per key; GetEntry and RemoveEntry lock on this dictionary itself.
        /// </summary>
        private readonly Dictionary<ConsensusKey, Entry> _entries;

        /// <summary>
        /// Time of the last interval-based selection. It starts at default(DateTime), so the first
        /// call sees a huge gap, which is clamped to the 5 second maximum.
        /// </summary>
        private DateTime _lasttrigger;

        private const double MAXIMUM_REFRESH_INTERVAL_IN_SECONDS = 5;
        private const double MINIMUM_REFRESH_INTERVAL_IN_SECONDS = 0.1;

        /// <summary>
        /// Entries handed out for refresh whose completion has not been reported yet. A capture or
        /// discard removes them and feeds the rate computer.
        /// </summary>
        private readonly HashSet<Entry> _pending;
        /// <summary>
        /// Maps each score to the entries filed under it, in ascending score order. An entry
        /// appears at most once, under the score stored in its MappedScore.
        /// </summary>
        private readonly SortedDictionary<double, OrderedSet<Entry>> _affinitymap;
        private readonly RateComputer _ratecomputer;

        /// <summary>
        /// Target refreshes per second, stored in the rate computer that gates
        /// GetNextConsensusKeysToRefresh.
        /// </summary>
        public double RefreshRate { get => _ratecomputer.TargetRate; set => _ratecomputer.TargetRate = value; }

        /// <summary>
        /// Caps the pending keys in GetNextConsensusKeysToRefresh001, the only place it is read
        /// here. With a value of 1, no further key is yielded while one is pending.
        /// </summary>
        public int RefreshLimit => 1;

        public RefreshMonitor()
        {
            _entries = new Dictionary<ConsensusKey, Entry>();
            _affinitymap = new SortedDictionary<double, OrderedSet<Entry>>();
            _pending = new HashSet<Entry>();
            _ratecomputer = new RateComputer();
        }

        public string Tag { get; set; }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(RefreshMonitor));

        public override string ToString() => GetType().Name + "(" + Tag + ")";

        /// <summary>
        /// Creates the entry if needed and reports completion if the key was pending. The score is
        /// applied only when the list's timestamp is newer than any seen for that key.
        /// </summary>
        public void Captured(MasterList ml, double score, int position)
        {
            Trace(Verbose, "M4775-03: key " + ml.ConsensusKey.To7String() + " capture " + position + ": " + score.ToString("0.000"));

            var entry = GetEntry(ml.ConsensusKey);
            entry.Captured(ml, score, position);
            ReportComplete(entry);
        }

        public void Detected(Data.Persistent.ConsensusKeySetupData data)
        {
            GetEntry(data.Key).Detected(data);
        }

        /// <summary>
        /// Unknown keys are ignored rather than created. A known entry is removed from both the
        /// entry table and the affinity map, and counts as completed if it was pending.
        /// </summary>
        public void Discarded(ConsensusKey key)
        {
            var entry = GetEntry(key, false);
            if(entry != null)
            {
                entry.Discarded();
                ReportComplete(entry);
            }
        }

        public void Lost(ConsensusKey key)
        {
            GetEntry(key).Lost();
        }

        /// <summary>
        /// Gives every known entry its initial score from its candidate for this address and
        /// routing, which files or re-files each entry in the affinity map.
        /// </summary>
        public void LoadingCompleted(NetworkAddress address, RoutingVector routing)
        {
            foreach(var entry in _entries.Values)
            {
                var candidate = ConsensusCycleOperations.GetCandidate(address, routing, entry.Key);
                entry.SetInitialScore(candidate.Score);
            }
            Trace(Verbose, "M4775-07: affinity map contains " + _affinitymap.Count + " entries.");
        }

        /// <summary>
        /// Hands out keys lowest score first for as long as the rate computer allows another one,
        /// and stops early when the map is empty. A chosen entry stays out of the map until a newer
        /// capture or a new initial score maps it again. The count is recorded as a performance
        /// event even when it is zero.
        /// </summary>
        public IEnumerable<ConsensusKey> GetNextConsensusKeysToRefresh()
        {
            var result = new List<ConsensusKey>();

            // Each true from Schedule already counts as a granted slot in the scheduled rate, even
            // when the map turns out to be empty and no key is returned.
            while(_ratecomputer.Schedule())
            {
                var entry = GetNextMapping();

                if(entry != null)
                {
                    _pending.Add(entry);
                    result.Add(entry.Key);
                }
                else
                {
                    break;
                }
            }

            using(var pd = new PerformanceEvent("CUBE.Unity.Refresh.Scheduled"))
            {
                pd.NumberOfEvents = result.Count;
            }

            return result;
        }

        /// <summary>
        /// Chooses keys by elapsed time instead of by the rate computer, picking the entries
        /// checked least recently and marking them checked and pending. As an iterator, none of
        /// this runs, not even the update of _lasttrigger, until the result is enumerated.
        /// </summary>
        public IEnumerable<ConsensusKey> GetNextConsensusKeysToRefresh001()
        {
            var now = DateTime.UtcNow;
            var dt = (now - _lasttrigger).TotalSeconds;

            if(dt > MAXIMUM_REFRESH_INTERVAL_IN_SECONDS)
            {
                dt = MAXIMUM_REFRESH_INTERVAL_IN_SECONDS;
            }

            if(dt < MINIMUM_REFRESH_INTERVAL_IN_SECONDS)
            {
                dt = MINIMUM_REFRESH_INTERVAL_IN_SECONDS;
            }

            // The interval is clamped to 0.1 to 5 seconds; for example, 2 seconds at a rate of 1.5
            // gives ceil(3.0) = 3 keys, then capped to what the limit leaves beside the pending keys.
            var count = (int)Math.Ceiling(dt * RefreshRate);
            count = Math.Min(count, RefreshLimit - _pending.Count);

            // When the pending set already reaches RefreshLimit, count is zero or negative and
            // Take yields nothing.
            foreach(var entry in _entries.Values.OrderBy(e => e.LastCheckedTS).Take(count))
            {
                entry.UpdateLastChecked();
                _pending.Add(entry);
                yield return entry.Key;
            }

            _lasttrigger = now;
        }

        /// <summary>
        /// Uses MappedScore rather than the current Score, because Score may have changed since the
        /// entry was filed. Unmapped entries are left alone, and an emptied list is dropped.
        /// UpdateMapping calls this while already holding the lock, which Monitor re-entry allows.
        /// </summary>
        private void RemoveMapping(Entry entry)
        {
            lock(_affinitymap)
            {
                if(entry.MappedScore is double previous)
                {
                    if(_affinitymap.TryGetValue(previous, out var list))
                    {
                        if(list.Remove(entry) && (list.Count == 0))
                        {
                            _affinitymap.Remove(previous);
                        }
                    }
                    entry.MappedScore = null;
                }
            }
        }

        /// <summary>
        /// Score is read before locking. The entry is removed from its old position first, so it is
        /// never listed under two scores. For example, an entry moving from 0.4 to 0.7 leaves the
        /// 0.4 list and is appended to the 0.7 list, behind the entries already waiting there.
        /// </summary>
        private void UpdateMapping(Entry entry)
        {
            var score = entry.Score;

            lock(_affinitymap)
            {
                RemoveMapping(entry);

                if(!_affinitymap.TryGetValue(score, out var list))
                {
                    list = new OrderedSet<Entry>();
                    _affinitymap.Add(score, list);
                }

                list.Add(entry);
                entry.MappedScore = score;
            }
        }

        /// <summary>
        /// Removes and returns the first entry of the lowest-score list, or null when the map is
        /// empty. FirstOrDefault on an empty map gives a default pair whose Value is null, which
        /// ends the loop. An emptied list is dropped, and the loop retries if that list yielded
        /// nothing.
        /// </summary>
        private Entry GetNextMapping()
        {
            Entry result = null;

            lock(_affinitymap)
            {
                while(true)
                {
                    var first = _affinitymap.FirstOrDefault();
                    var list = first.Value;
                    if(list != null)
                    {
                        result = list.RemoveFirst();
                        if(list.Count == 0)
                        {
                            _affinitymap.Remove(first.Key);
                        }
                        if(result != null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the entry under the dictionary lock, creating it by default. With createif
        /// false, a missing key yields null.
        /// </summary>
        private Entry GetEntry(ConsensusKey key, bool createif = true)
        {
            Entry entry = null;

            lock(_entries)
            {
                if(!_entries.TryGetValue(key, out entry) & createif)
                {
                    entry = new Entry(this, key);
                    _entries.Add(key, entry);
                }
            }

            return entry;
        }

        /// <summary>
        /// The mapping is removed only when the key was still present, so removing an entry twice
        /// has no further effect.
        /// </summary>
        private void RemoveEntry(Entry entry)
        {
            lock(_entries)
            {
                if(_entries.Remove(entry.Key))
                {
                    RemoveMapping(entry);
                }
            }
        }

        /// <summary>
        /// Only entries that were handed out for refresh count. Capturing a key that was never
        /// scheduled leaves the measured rate unchanged.
        /// </summary>
        private void ReportComplete(Entry entry)
        {
            if(_pending.Remove(entry))
            {
                _ratecomputer.Report();
            }
        }

        /// <summary>
        /// Per-key state: the newest master timestamp seen, the last time the interval-based
        /// selection picked the key, and the current score.
        /// </summary>
        private class Entry
        {
            public ConsensusKey Key { get; }

            public RefreshMonitor Parent { get; }

            public DateTime LastMasterTS { get; private set; }

            public DateTime LastCheckedTS { get; private set; }

            public double Score { get; private set; }

            public Entry(RefreshMonitor parent, ConsensusKey key)
            {
                Parent = parent;
                Key = key;
                // Starts at -1 and is not mapped until SetInitialScore or a newer capture calls
                // UpdateMapping.
                Score = -1;
            }

            /// <summary>
            /// Score under which the entry is currently filed in the affinity map, or null when
            /// unmapped. It is kept apart from Score so RemoveMapping finds the right list.
            /// </summary>
            internal double? MappedScore;

            public void Detected(Data.Persistent.ConsensusKeySetupData data)
            {
                UpdateMasterTS(data.MasterTS);
            }

            public void Lost()
            {
            }

            /// <summary>
            /// Older or equal timestamps are ignored, so a stale capture cannot overwrite the score
            /// from a newer one.
            /// </summary>
            public void Captured(MasterList ml, double score, int position)
            {
                if(UpdateMasterTS(ml.Timestamp))
                {
                    Score = score;
                    Parent.UpdateMapping(this); // re-map if we just had to update.
                }
            }

            public void SetInitialScore(double score)
            {
                Score = score;
                Parent.UpdateMapping(this);
            }

            public void Discarded()
            {
                Parent.RemoveEntry(this);
            }

            /// <summary>
            /// Returns true only for a strictly newer timestamp. LastMasterTS starts at
            /// default(DateTime), so any later first timestamp counts.
            /// </summary>
            private bool UpdateMasterTS(DateTime masterTS)
            {
                var result = false;

                if(LastMasterTS < masterTS)
                {
                    LastMasterTS = masterTS;
                    result = true;
                }
                return result;
            }

            public void UpdateLastChecked()
            {
                LastCheckedTS = DateTime.UtcNow;
            }
        }
    }
}
