/*
 * Abstract base for consensus errors, carrying only a message.
 */
using System;

namespace BRIVOTEC.Consensus.Abstract
{
    public abstract class ConsensusException : Exception
    {
        protected ConsensusException(string message)
            : base(message)
        {
        }
    }
}
