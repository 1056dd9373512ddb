namespace QUASADEX.Identity
{
    using QUASADEX.Commands.Identity;
    using QUASADEX.Interfaces;
    using QUASADEX.Security;


    /// <summary>
    /// Provide support for the creation of <see cref="IIdentityReference"/> objects.
    /// </summary>
    class IdentityReferenceFactory
    {
        /// <summary>
        /// The type of reference to create.
        /// </summary>
        private PrincipalReferenceKind _kind;


        /// <summary>
        /// Configure the factory to produce a reference of the indicated kind.
        /// </summary>
        /// 
        /// <param name="kind">
        /// The kind.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public IdentityReferenceFactory WithReferenceKind(PrincipalReferenceKind kind)
        {
            // The setting persists, so every later reference made by this factory uses the same
            // kind until it is changed.
            _kind = kind;
            return this;
        }


        /// <summary>
        /// Create an identity reference for the specified principal.
        /// </summary>
        /// 
        /// <param name="principal">
        /// The principal.
        /// </param>
        /// 
        /// <returns>
        /// The reference.
        /// </returns>
        public IIdentityReference CreateIdentityReference(global::Security.ISecurityPrincipal principal)
        {
            var reference = new IdentityReference();

            reference.QualifiedName = principal.Name;
            reference.KeyID = principal.KeyID;

            // Only the certificate-containing kind embeds the encoded certificate; any other kind
            // carries just the name and key ID.
            if (_kind == PrincipalReferenceKind.CertificateContainingReference)
            {
                reference.Certificate = new CertificateEncoder().EncodeCertificate(principal.Certificate);
            }

            return reference;
        }

    } //class
} //ns
