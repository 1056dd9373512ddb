/*
 * Raised by MessageFactory.CreateCongregate when walking the whole cycle finds no available
 * candidate.
 */
namespace BRIVOTEC.Consensus.Exceptions
{
    internal class InsufficientCandidatesException : Abstract.ConsensusException
    {
        public InsufficientCandidatesException(string message)
            : base(message)
        {
        }
    }
}
