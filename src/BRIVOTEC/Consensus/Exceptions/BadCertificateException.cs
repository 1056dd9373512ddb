/*
 * Derives from Exception directly, so catching ConsensusException misses it.
 */
using System;

namespace BRIVOTEC.Consensus.Exceptions
{
    internal class BadCertificateException : Exception
    {
        public BadCertificateException(string message)
            : base(message)
        {
        }
    }
}
