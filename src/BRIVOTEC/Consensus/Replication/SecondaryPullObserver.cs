/*
 * Specializes the pull observer for a secondary node: it pulls from the first member of the master
 * list, which First() requires to be non-empty, and it prints as S-PULL with the key's short form.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Network;
using System;
using System.Linq;

namespace BRIVOTEC.Consensus.Replication
{
    class SecondaryPullObserver
        :
        PullReplicationObserver
    {
        protected override NetworkAddress Destination => this.Context.MasterList.Members.First();
        protected override string KindName => "SecondaryPull";

        public SecondaryPullObserver(IReplicationContext context) : base(context)
        {
        }

        public override String ToString() =>
            "S-PULL(" + Key.To7String() + ")";
    }
}
