/*
 * Identifies a cycle by the ordered list of its member addresses, joined with colons into an ID
 * string. That string alone drives equality and hashing, so the same members in a different order
 * form a different identifier.
 */
using Common;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace BRIVOTEC.Consensus.Data
{
    public class CycleIdentifier
    {
        public string ID { get; }

        public NetworkAddress[] Members { get; }

        public CycleIdentifier(IEnumerable<NetworkAddress> members)
        {
            // ToArray copies the members, so later changes to the source sequence do not alter ID.
            Members = members.ToArray();

            ID = string.Join(":", Members.Select(c => c));
        }

        public override string ToString()
            => "C(" + Members.Select(m => m.ToPrintableString()).ToSeparatorList() + ")";

        public override int GetHashCode()
            => ID.GetHashCode();

        public bool Equals(CycleIdentifier other)
            => this.Equals((object)other);

        /// <summary>
        /// Compares with the invariant culture rather than ordinally; null or any other type
        /// returns false because the pattern match fails.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CycleIdentifier c)
            {
                return ID.Equals(c.ID, StringComparison.InvariantCulture);
            }

            return false;
        }

    }
}
