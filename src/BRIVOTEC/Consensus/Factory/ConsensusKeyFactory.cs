using BRIVOTEC.Network;
using Common;
using System.Security.Cryptography;
using BRIVOTEC.Consensus.Data;
using System.Text;
using System.Collections.Generic;

namespace BRIVOTEC.Consensus.Factory
{
    /// <summary>
    /// Hands out one shared key instance per distinct 32-byte value. Repeated lookups of equal
    /// bytes return the same object.
    /// </summary>
    public static class ConsensusKeyFactory
    {
        /// <summary>
        /// Generate the ConsensusKey object from the <c>arg</c> string value of the entry that has been transform with a SHA256
        /// algorithm.
        /// </summary>
        /// <param name="digestedtext">A string object hashed into SHA256 bytes arrange</param>
        /// <returns>The associated ConsensusKey object that describe for the same bytes arrange produce by the <c>arg</c> value</returns>
        public static ConsensusKey FromText(string digestedtext)
        {
            // The cache is keyed by the SHA256 digest, and the original text is attached to the
            // shared instance as its SKey.
            return GetEntry(digestedtext.ToSHA256()).WithSource(digestedtext);
        }

        /// <summary>
        /// Returns the associated ConsensusKey object that describe for the same bytes arrange produce by the 
        /// <c>arg</c> 32 bytes array object
        /// </summary>
        public static ConsensusKey FromBytes(byte[] bytes)
        {
            return GetEntry(bytes);
        }

        /// <summary>
        /// Generate a random ConsensusKey for testing and other purposes.
        /// </summary>
        public static ConsensusKey CreateRandom()
        {
            // 32 bytes matches the SHA256 length and the fixed 32-byte key read in
            // MasterListSerializer.
            byte[] bytes = new byte[32];
            RandomNumberGenerator.Create().GetBytes(bytes);
            return FromBytes(bytes);
        }

        public static ConsensusKey FromNetworkAddress(NetworkAddress address) 
           =>FromBytes(address.BAddress);
       

        [Common.ObjectDebugCompact]
        private class CachedConsensusKey : ConsensusKey
        {
            private string _skey;
            private byte[] _bytes;

            public override byte[] Bytes => _bytes;
            public override string SKey => _skey;

            public CachedConsensusKey(byte[] bytes) 
            {
                    _bytes = bytes;
            }

            public CachedConsensusKey WithSource(string argument)
            {
                    _skey = argument;
                    return this;
            }
        }

         
        /// <summary>
        /// ByteArrayComparer makes lookups compare array contents, not references. Without it,
        /// every call would add a new entry.
        /// </summary>
        private static Dictionary<byte[], CachedConsensusKey> _keys = new Dictionary<byte[], CachedConsensusKey>(new ByteArrayComparer());

        private static CachedConsensusKey GetEntry(byte[] key)
        {
            CachedConsensusKey entry;
            // The dictionary is static and shared across callers, so lookup and insert must run
            // under one lock.
            lock (_keys)
            {
                if (!_keys.TryGetValue(key, out entry))
                {
                    entry = new CachedConsensusKey(key);
                    _keys.Add(key, entry);
                }
            }
            return entry;
        }
    }
}
