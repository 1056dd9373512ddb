/*
 * Consensus exception with only a message, visible outside the assembly.
 */
namespace BRIVOTEC.Consensus.Exceptions
{
    public class UnreachableException : Abstract.ConsensusException
    {
        public UnreachableException(string message)
            : base(message)
        {
        }
    }
}
