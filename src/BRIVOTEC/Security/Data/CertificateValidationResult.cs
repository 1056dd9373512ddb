namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// The outcome of validating a certificate or one of its signatures.
    /// </summary>
    public enum CertificateValidationResult
    {
        /// <summary>
        /// Not yet validated.
        /// </summary>
        Unvalidated,
        /// <summary>
        /// Every signature verified.
        /// </summary>
        Validated,
        /// <summary>
        /// A signature did not verify.
        /// </summary>
        InvalidSignature,
        /// <summary>
        /// The subject has no public key.
        /// </summary>
        PublicKeyMissing,
        /// <summary>
        /// The subject has no network name.
        /// </summary>
        NetworkNameMissing,
        /// <summary>
        /// The certificate carries no signatures.
        /// </summary>
        NoSignatures,
        /// <summary>
        /// The certificate has no subject.
        /// </summary>
        SubjectMissing,
    }
}
