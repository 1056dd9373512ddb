using Common;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides an implementation of a certificate subject record.
    /// </summary>
    public class Subject
    {
        /// <summary>
        /// Provides the public network name.
        /// </summary>
        public string NetworkName { get; }
        /// <summary>
        /// Provides the network public key.
        /// </summary>
        public CubeNetPublicKeyInfo PublicKey { get; set; }

        public Subject(string name, CubeNetPublicKeyInfo publickey)
        {
            NetworkName = name;
            PublicKey = publickey;
        }

        /// <summary>
        /// Throws when PublicKey is null.
        /// </summary>
        public override string ToString() => $"{GetType().Name}({NetworkName}, {PublicKey.KeyIdentifier.To7String()})";
    }
}
