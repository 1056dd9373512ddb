/*
 * Records a node's proposal: the issuing node's address and generation, read once in the
 * constructor, plus a score, with a one-line text form for display.
 */
using Cube.Extensions;
using Cube.Interface.Consensus;
using Cube.Interface.Network;

namespace Cube.Consensus.States.Distributed
{
    public class Proposal
    {
        public Address Issuer { get; private set; }
        public Score Score { get; private set; }

		public long Generation { get; private set; }

        public Proposal() { }

        public Proposal(INodeWithKeySet node, Score score)
        {
            Issuer = node.Address;
            // Generation is a long copied at construction, so later changes to the node's
            // generation do not alter this proposal.
            Generation = node.Generation;
            Score = score;
        }
        
        public override string ToString() 
        { 
            return string.Format("Proposal({0}: {1,10:0.000} {2})", Issuer.To7String(), Score, Generation);
        }
	}
}
