using System;

namespace BRIVOTEC.Security.Abstract
{
    [Common.ObjectDebugCompact]
    public abstract class CUBEPublicKeyInfo
    {
        /// <summary>
        /// Compared with signer identifiers, so this must be encoded consistently with the Base32
        /// form used for lookups.
        /// </summary>
        public abstract String KeyIdentifier { get; }

        public abstract byte[] Encoded { get; }

        /// <summary>
        ///     Whether this subject has a private key.
        /// </summary>
        public virtual bool HasPrivateKey => false;

        /// <summary>
        ///     For convenience on specific classes.
        /// </summary>
        public virtual System.Security.Cryptography.AsymmetricAlgorithm KeyObject => null;
    }
}
