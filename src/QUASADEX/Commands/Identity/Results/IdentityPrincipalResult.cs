namespace QUASADEX.Commands.Identity.Results
{
    /// <summary>
    /// Describes a principal of an identity
    /// </summary>
    public class IdentityPrincipalResult
    {
        /// <summary>
        /// Principal identifier
        /// </summary>
        public long ID;

        /// <summary>
        /// Principal name
        /// </summary>
        public string Name;

        /// <summary>
        /// Key identifier
        /// </summary>
        public BinaryIdentifier KeyID;

        /// <summary>
        /// Implementation of the principal
        /// </summary>
        public object Implementation;

        /// <summary>
        /// Whether a private key is present
        /// </summary>
        public bool HasPrivateKey;

        /// <summary>
        /// Whether the name is trusted
        /// </summary>
        public bool IsTrustedName;

        /// <summary>
        /// Certificate of the principal
        /// </summary>
        public object Certificate;

        /// <summary>
        /// Store identifier
        /// </summary>
        public long StoreID;
    }
}
