namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// The disposition a signer gives a certificate; it is signed as its numeric value and a
    /// certificate takes the highest disposition of its signatures.
    /// </summary>
    public enum CertificateDisposition : long
    {
        /// <summary>
        /// No disposition given.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// The certificate is disabled.
        /// </summary>
        Disabled = 1,
        /// <summary>
        /// An ordinary node certificate.
        /// </summary>
        Ordinary = 2,
        /// <summary>
        /// The signer accepts the subject.
        /// </summary>
        Accept = 3,
    }
}
