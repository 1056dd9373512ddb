namespace BRIVOTEC.Security
{
    /// <summary>
    /// The encodings <see cref="ISecurityProvider.Encode(object, SecurityFormat)"/> produces.
    /// </summary>
    public enum SecurityFormat
    {
        /// <summary>
        /// The subject public key info.
        /// </summary>
        SubjectPublicKey,
        /// <summary>
        /// The whole certificate.
        /// </summary>
        Certificate,
        /// <summary>
        /// The binary key encoding.
        /// </summary>
        Binary,
        /// <summary>
        /// The DER public key encoding.
        /// </summary>
        PublicDER,
        /// <summary>
        /// The raw key encoding the X4036 authentication exchange sends; for a key object
        /// <see cref="ISecurityProvider.Encode(object, SecurityFormat)"/> gives its public key.
        /// </summary>
        RawPrivate,
    }
}
