/*
 * Raised by Cycle.GetCandidate when the given address is not a member.
 */
namespace BRIVOTEC.Consensus.Exceptions
{
    internal class AddressNotInCycleException : Abstract.ConsensusException
    {
        public AddressNotInCycleException(string message)
            : base(message)
        {
        }
    }
}
