/*
 * Arranges a set of candidates into a ring and answers position queries on it. The constructor
 * sorts the candidates once by OrderingKey. An address-to-index map and the cycle identifier are
 * both derived lazily from that sorted array on first use. GetCandidate looks up a node's index in
 * the map and steps around the ring with modular arithmetic, so positive and negative offsets both
 * wrap.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Consensus.Data
{
    // immutable, concurrency thread safe
    class Cycle : ICycle
    {
        #region Private fields
        private readonly Lazy<IReadOnlyDictionary<NetworkAddress, int>> _candidatemap;
        private readonly Lazy<CycleIdentifier> _cycleid;
        #endregion

        #region Public properties
        public CycleIdentifier ID => _cycleid.Value;
        public Candidate[] Candidates { get; }
        public int Length => Map.Count;

        protected IReadOnlyDictionary<NetworkAddress,int> Map => _candidatemap.Value;
        #endregion

        #region Constructors
        public Cycle(IEnumerable<Candidate> candidates)
        {
            // sorted by angle, then address
              Candidates = candidates
                .OrderBy(c => c.OrderingKey)
                .ToArray();

            // Lazy defaults to thread-safe single execution, so concurrent first readers build the
            // map once. Duplicate or null addresses make Dictionary.Add throw at that first access
            // rather than in the constructor.
            _candidatemap = new Lazy<IReadOnlyDictionary<NetworkAddress, int>>(ValidateCandidateMap);
            _cycleid = new Lazy<CycleIdentifier>(ValidateCycleIdentifier);

        }
        #endregion

        #region Private methods
        private Dictionary<NetworkAddress, int> ValidateCandidateMap()
        {
            var result = new Dictionary<NetworkAddress, int>();

            for (int i=0;i< Candidates.Length; i++)
            {
                result.Add(Candidates[i].Address, i);
            }

            return result;
        }

        private CycleIdentifier ValidateCycleIdentifier()
        {
            return new CycleIdentifier(Candidates.Select(c => c.Address));
        }
        #endregion

        #region Public methods
        public bool Contains(NetworkAddress address)
            => Map.ContainsKey(address);

        public Candidate GetCandidate(NetworkAddress self, int position)
        {
            if (Map.TryGetValue(self, out var index) == false)
                throw new Exceptions.AddressNotInCycleException("E3939-03: address not in cycle.");

            // Example: with 5 candidates and self at index 0, position -1 gives (0 - 1 + 5) % 5 =
            // 4, the last candidate, while position 0 returns self.
            var candidate = Candidates[ModAdd(index, position, Map.Count)];

            return candidate;
        }

        /// <summary>
        /// Adding n keeps offsets down to -n non-negative; the result is a valid index only while a
        /// + b + n is not negative.
        /// </summary>
        private int ModAdd(int a, int b, int n)
            => (a + b + n) % n;

        /// <summary>
        /// Built from the map's keys; use Candidates or ID when the sorted ring order matters.
        /// </summary>
        public NetworkAddress[] Members => Map.Keys.ToArray();

        public override string ToString()
            => string.Join(", ", Candidates.Cast<object>());
        #endregion
    }
}
