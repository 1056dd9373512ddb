/*
 * Holds a set of consensus keys and, for each of the 256 routing bits, the sum of that bit over
 * all keys. Insert and Delete change the sums only when the set actually changes, and each change
 * bumps the version and drops the cached RoutingVector. Routing rebuilds the vector on demand from
 * a copy of the sums. Reads and writes of the set and the sums share one lock.
 */
using System;
using System.Collections.Generic;
using BRIVOTEC.Consensus.Data;
using Common;
using System.Linq;

namespace BRIVOTEC.Consensus
{
    internal class Urn
    {
        private readonly HashSet<ConsensusKey> _keys;
        private RoutingVector _vector;
        private long[] _weights;
        private long _version;

        public const int NumberOfRoutingBits = 256;

        public int Count => GetCount();

        public IEnumerable<ConsensusKey> Keys => GetKeys();

        public RoutingVector Routing => ValidateVector();

        public long Version { get => _version; set => SetVersion(value); }

        public Urn()
        {
            _weights = new long[NumberOfRoutingBits];
            _keys = new HashSet<ConsensusKey>();
            _version = 0;
        }

        /// <summary>
        /// Returns false for a key already present, leaving the weights and version unchanged.
        /// </summary>
        public bool Insert(ConsensusKey key)
        {
            bool result;

            lock(_syncroot)
            {
                if(_keys.Add(key))
                {
                    Apply(1, key);
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false for an absent key, so the weights are never subtracted twice for the same
        /// key.
        /// </summary>
        public bool Delete(ConsensusKey key)
        {
            bool result;

            lock(_syncroot)
            {
                if(_keys.Remove(key))
                {
                    Apply(-1, key);
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds or subtracts each key bit into its running sum. For example, inserting two keys
        /// with bit 5 set and deleting one of them leaves a weight of 1 at index 5.
        /// </summary>
        private void Apply(int factor, ConsensusKey key)
        {
            for(var i = 0; i < NumberOfRoutingBits; i++)
            {
                _weights[i] += factor * key.Bits[i];
            }
            _version++;
            _vector = null;
        }

        private readonly object _syncroot = new object();

        /// <summary>
        /// The weights are copied into the vector, so later inserts and deletes do not alter a
        /// vector already handed out.
        /// </summary>
        private RoutingVector ValidateVector()
        {
            lock(_syncroot)
            {
                if(_vector == null)
                {
                    _vector = new RoutingVector(_version, _keys.Count, _weights.ToArray());
                }
                return _vector;
            }
        }

        private int GetCount()
        {
            lock(_syncroot)
            {
                return _keys.Count;
            }
        }

        /// <summary>
        /// Returns a snapshot list, so callers can enumerate the keys without holding the lock.
        /// </summary>
        private IEnumerable<ConsensusKey> GetKeys()
        {
            lock(_syncroot)
            {
                return _keys.ToList();
            }
        }

        /// <summary>
        /// Accepts an equal or higher version. A lower nonzero value is ignored with a warning, and
        /// a lower value of zero is ignored silently.
        /// </summary>
        private void SetVersion(long value)
        {
            lock(_syncroot)
            {
                if(_version <= value)
                {
                    _version = value;
                }
                else if(value != 0)
                {
                    Common.Log.Warning("W5211-02: attempt to set urn version to a lower value (" + _version + "," + value + "), ignored.");
                }
            }
        }
    }
}
