using System;
using System.Linq;

using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Network
{
    /// <summary>
    /// Represents a multi-platform and multi-hop network address.
    /// </summary>
    public abstract class NetworkAddress
    {
        #region Common

        /// <summary>
        /// Gets the string representation with single component uri format.
        /// </summary>
        public abstract string SAddress { get; }

        /// <summary>
        /// Gets the binary representation of this network address.
        /// </summary>
        public abstract byte[] BAddress { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has subject.
        /// </summary>
        public bool HasSubject => NetworkName != null && PublicKey != null;

        /// <summary>
        /// Performs an implicit conversion from <see cref="BRIVOTEC.Network.NetworkAddress"/> to <see cref="BRIVOTEC.Security.Data.Subject"/>.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>The result of the conversion.</returns>
        /// <exception cref="ArgumentNullException">
        /// address
        /// or
        /// Name
        /// or
        /// PublicKey
        /// </exception>
        public static implicit operator Subject(NetworkAddress address)
        {
            // The conversion needs both network name and public key; HasSubject tells callers
            // beforehand whether it will throw.
            if (address == null) throw new ArgumentNullException(nameof(address));

            if (address.NetworkName == null) throw new ArgumentNullException(nameof(address.NetworkName));
            if (address.PublicKey == null) throw new ArgumentNullException(nameof(address.PublicKey));

            // Address and Subject share only name and key; certificate and binary form are not
            // carried over.
            return new Subject(address.NetworkName, address.PublicKey);
        }

        #endregion

        #region Node

        /// <summary>
        /// Gets the name of the network.
        /// </summary>
        public abstract string NetworkName { get; }

        /// <summary>
        /// Gets the certificate.
        /// </summary>
        public abstract CubeNetCertificate Certificate { get; }

        /// <summary>
        /// Gets the public key used by this instance.
        /// </summary>
        public abstract CubeNetPublicKeyInfo PublicKey { get; }


        #endregion
    }
}
