namespace Security.Methods.Asymmetric
{
    // instances going to be derived from an external source.
    public sealed class GenericPublicKey : AsymmetricMethod, IAsymmetricPublicKey
    {
        /// <summary>
        /// Not an RSAMethod or ECDSAMethod, so AlgorithmConverter rejects it with
        /// NotSupportedException.
        /// </summary>
        public GenericPublicKey() : base ()
        {
        }
    }

    // instances going to be derived from an external source.
    public sealed class GenericPrivateKey : AsymmetricMethod, IAsymmetricPrivateKey
    {
        /// <summary>
        /// Sealed, and likewise has no mapping in AlgorithmConverter.
        /// </summary>
        public GenericPrivateKey() : base ()
        {
        }
    }
}
