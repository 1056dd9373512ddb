using Cube.Interface.Network;
using Common;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Cube.Interface.Network
{
    /// <summary>
    /// Interns addresses, so equal byte content gives one shared instance.
    /// </summary>
    public static class AddressFactory
    {
        #region Fields

        /// <summary>
        /// The cache is keyed by byte content. Entries are never removed, so it grows with every
        /// distinct address loaded.
        /// </summary>
        private static readonly Dictionary<byte[], Address> _addresscache = new Dictionary<byte[], Address>(new ByteArrayComparer());

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new random Address.
        /// </summary>
        /// <returns>The created node address.</returns>
        public static Address CreateRandom()
        {
            // Uses 32 cryptographically random bytes, which meets the minimum length of Address.
            var ba = new byte[Address.MinimumAddressBytes];
            // The generator created here is not disposed.
            RandomNumberGenerator.Create().GetBytes(ba);
            return LoadAddress(ba);
        }

        /// <summary>
        /// Creates a new Address using the specified data.
        /// </summary>
        /// <param name="addressbytes">The node address bytes.</param>
        /// <returns>The created node address.</returns>
        public static Address LoadAddress(byte[] addressbytes)
        {
            Address address;
            // The lock is required because Dictionary is not thread-safe and the cache is shared
            // by all callers.
            lock (_addresscache) {
                if (!_addresscache.TryGetValue(addressbytes, out address)) {
                    // The constructor may throw for a bad length. In that case nothing is added to
                    // the cache, and the exception passes to the caller after the lock is
                    // released.
                    address = new Address(addressbytes);
                    // The caller's array is stored as both key and value content. Changing it
                    // afterwards corrupts the lookup.
                    _addresscache.Add(addressbytes, address);
                }
            }
            return address;
        }

        /// <summary>
        /// Tries to create a new Address from the specified data stream.
        /// </summary>
        /// <param name="argument">A byte array that contains the data to initialize the new
        /// Address with.</param>
        /// <returns>The created Address or null.</returns>
        public static Address TryLoadAddress(byte[] argument)
        {
            // Null gives null. Any other array goes through LoadAddress and may throw there.
            return argument == null ? null : LoadAddress(argument);
        }

        #endregion
    }

}
