using System;
using System.Linq;

using BRIVOTEC.Network;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// The elected members of one consensus key, first the master, numbered in sequence and
    /// chained to the list it replaces.
    /// </summary>
    public class MasterList
    {
        public ConsensusKey ConsensusKey { get; }
        public NetworkAddress[] Members { get; }
        public long Sequence { get; }
        public DateTime Timestamp { get; }
        public AttachParameters[] Attachments { get; }
        /// <summary>
        /// The list this one replaces; null for the first list and for one read from its encoding.
        /// </summary>
        public MasterList Previous { get; }

        public MasterList(ConsensusKey consensusKey, NetworkAddress[] nodes, long sequence, DateTime timestamp, AttachParameters[] attachments)
        {
            ConsensusKey = consensusKey;
            Members = nodes;
            Sequence = sequence;
            Timestamp = timestamp;
            Attachments = attachments ?? new AttachParameters[0];
        }

        public MasterList(ConsensusKey consensusKey, NetworkAddress[] nodes, MasterList previous, DateTime timestamp, AttachParameters[] attachments)
            : this(consensusKey, nodes, (previous?.Sequence ?? 0) + 1, timestamp, attachments)
        {
            Previous = previous;
        }

        /// <summary>
        /// Position of the address among the members, -1 when it is none.
        /// </summary>
        public int IndexOf(NetworkAddress address) => Array.IndexOf(Members, address);

        public bool AreMembersEqual(NetworkAddress[] members) => Members.SequenceEqual(members);

        public override string ToString()
            => "ML(" + Sequence.ToString() + ":" + string.Join(",", Members.Select(m => m.ToPrintableString())) + ")";
    }
}
