namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides details about a key pair.
    /// </summary>
    public class PublicKeyDetails
    {
        /// <summary>
        /// Provides the algorithm object identifier.
        /// </summary>
        public string AlgorithmOID;
        /// <summary>
        /// Provides the bit size of the key.
        /// </summary>
        public int KeyBitLength;
    }
}
