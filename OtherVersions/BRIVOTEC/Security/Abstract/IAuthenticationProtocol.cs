using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;

namespace BRIVOTEC.Security.Abstract
{
    /// <summary>
    /// Hosts keep calling Transact with peer messages until IsCompleted is true. ProtocolIdentifier
    /// selects the protocol implementation.
    /// </summary>
    public interface IAuthenticationProtocol
    {
        /// <summary>
        ///     True if protocol has completed and no further communication
        ///     is necessary.
        /// </summary>
        bool IsCompleted { get; }
        /// <summary>
        ///     String identifier used to signal protocol to host.
        /// </summary>
        string ProtocolIdentifier { get; }
        /// <summary>
        ///     Transacts the given input to output.
        /// </summary>
        /// <returns>The output of the transaction.</returns>
        byte[] Transact(byte[] input);
    }
}
